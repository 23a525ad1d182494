namespace ElnoTix.Core
{
    // An effect raised each time its owner blocks (the player's Block.BlockAction), on every
    // client.
    public abstract class BlockTechnique : Technique
    {
        private Block bound;

        protected abstract void OnBlock();

        protected virtual void Started() { }

        protected override void Awake()
        {
            base.Awake();
            bound = data != null ? data.block : null;
            if (bound != null) bound.BlockAction += Raise;
        }

        private void Start() { Started(); }

        private void Raise(BlockTrigger.BlockTriggerType trigger) { OnBlock(); }

        protected virtual void OnDestroy()
        {
            if (bound != null) bound.BlockAction -= Raise;
        }
    }
}
