using System.Linq;
using UnityEngine;

namespace KosanAdam.Tests
{
    // Plays like an attentive player: reads the street ahead each frame and answers with the player's commands.
    // Tall hazards are passed by changing lane, low ones (top under 0.85 m) by jumping, overhead gates by sliding.
    public sealed class Runner
    {
        readonly Game game;
        readonly Transform player;
        bool sliding;
        float lane;
        public int Jumps { get; private set; }
        public int Slides { get; private set; }

        /// <summary>
        /// The start lane is snapped to the nearest multiple of 2 m; for example, x = 1.8 gives
        /// lane 2.
        /// </summary>
        public Runner(Game game) { this.game = game; player = Object.FindFirstObjectByType<PlayerController>().transform; lane = Mathf.Round(player.position.x / 2f) * 2f; }

        public void Run(float seconds)
        {
            var manager = Object.FindFirstObjectByType<GameManager>();
            // 60 steps per second of game time; stops early once neither IsRunning nor
            // V992IsStarting holds.
            for (int frame = 0; frame < seconds * 60f && (manager.IsRunning || manager.V992IsStarting); frame++) Step();
        }

        void Step()
        {
            float x = lane, z = player.position.z;
            // No new decision is made while the runner is still between lanes.
            if (Mathf.Abs(player.position.x - lane) > 0.05f) { game.Do("frames 1"); return; }
            var ahead = GameObject.FindGameObjectsWithTag("Obstacle").Select(o => o.GetComponent<Collider>())
                .Concat(Object.FindObjectsByType<KosanAdamV0932OverheadGate>(FindObjectsSortMode.None).Select(g => g.GetComponent<Collider>()))
                .Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy)
                .Select(c => c.bounds).Where(b => b.max.z > z - 0.4f && b.min.z < z + 16f).ToArray();
            // A hazard blocks a lane when it overlaps the 0.8 m band centred on it.
            bool Blocks(Bounds b, float lane) => b.min.x < lane + 0.4f && b.max.x > lane - 0.4f;
            // Overhead gates start at 0.45 m or higher, so they never count as tall.
            bool Tall(Bounds b) => b.max.y >= 0.85f && b.min.y < 0.45f;
            Bounds[] mine = ahead.Where(b => Blocks(b, x)).OrderBy(b => b.min.z).ToArray();
            // The nearest tall hazard in a lane, or far away; a lane with one right beside the runner can't be entered.
            float Nearest(float l) => ahead.Where(b => Blocks(b, l) && Tall(b)).Select(b => b.min.z - z).DefaultIfEmpty(99f).Min();
            if (Nearest(x) < 11f)
            {
                // Candidate lanes stay within -2..2 with 0.1 m slack and must be clear for the
                // next 4 m; the one whose tall hazard is farthest wins.
                float target = new[] { x - 2f, x + 2f }.Where(l => l >= -2.1f && l <= 2.1f && !ahead.Any(b => Blocks(b, l) && b.min.z - z < 4f)).OrderByDescending(Nearest).DefaultIfEmpty(x).First();
                // The runner switches only for a strictly better lane, so it never swaps between
                // equal ones.
                if (target != x && Nearest(target) > Nearest(x))
                {
                    game.Do(target < x ? "tap left" : "tap right");
                    lane = target;
                    return;
                }
            }
            Bounds? next = mine.Length > 0 ? mine[0] : (Bounds?)null;
            bool overhead = next.HasValue && next.Value.min.y >= 0.45f && next.Value.min.z - z < 5f;
            // Down is held through an overhead obstacle and released after it, and each slide is
            // counted once.
            if (overhead != sliding) { game.Do(overhead ? "hold down" : "release down"); sliding = overhead; if (overhead) Slides++; return; }
            // Jumps only for a low hazard between 2.5 and 4.5 m ahead.
            if (next.HasValue && !overhead && next.Value.max.y < 0.85f && next.Value.min.z - z is > 2.5f and < 4.5f) { game.Do("tap space"); Jumps++; return; }
            game.Do("frames 1");
        }
    }
}
