using UnityEngine;

namespace ElnoTix.Cards
{
    // A card whose effect is a component: each copy adds one more T to the player.
    public abstract class ComponentCard<T> : StatCard where T : Component
    {
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<T>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            T one = player.GetComponent<T>();
            if (one != null) Destroy(one);
        }
    }
}
