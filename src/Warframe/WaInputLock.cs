/*
 * Locks the local player's input by keeping stunnedInput set until a deadline. When the lock ends
 * or the component is disabled, the flag goes back to the game's own stun state.
 */
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // Freezes one player's movement for a moment by holding stunnedInput while the lock lasts.
    public class WaInputLock : MonoBehaviour
    {
        private CharacterData data;
        private float until;
        private bool applied;

        private void Awake()
        {
            data = GetComponent<CharacterData>();
        }

        internal static void Hold(Player p, float seconds)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data) || seconds <= 0f)
            {
                return;
            }

            WaInputLock lck = p.GetComponent<WaInputLock>() ?? p.gameObject.AddComponent<WaInputLock>();
            // Overlapping holds keep the later end time, so a 1 s hold with 3 s left changes
            // nothing.
            lck.until = Mathf.Max(lck.until, Time.time + seconds);
            lck.Apply();
        }

        internal static void ReleaseAll()
        {
            foreach (WaInputLock lck in FindObjectsOfType<WaInputLock>())
            {
                if (lck != null)
                {
                    lck.Release();
                }
            }
        }

        internal void Release()
        {
            until = 0f;
            Apply();
        }

        private void Update()
        {
            Apply();
        }

        private void Apply()
        {
            // Only the client controlling the player writes its input.
            if (data == null || data.input == null || !Players.IsLocal(data))
            {
                return;
            }

            if (Time.time < until && !data.dead)
            {
                data.input.stunnedInput = true;
                applied = true;
            }
            else if (applied)
            {
                // Restores the real stun flag rather than false, so a stun in progress survives
                // the lock ending. The applied flag ensures stunnedInput is touched only after
                // this lock has set it.
                data.input.stunnedInput = data.isStunned;
                applied = false;
            }
        }

        private void OnDisable()
        {
            until = 0f;
            if (applied && data != null && data.input != null)
            {
                data.input.stunnedInput = data.isStunned;
            }

            applied = false;
        }
    }
}
