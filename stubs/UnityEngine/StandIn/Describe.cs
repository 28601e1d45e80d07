// Stand-in for the Unity engine: not Unity API. What the console and the tests may read of the engine's plain state.
namespace UnityEngine.StandIn
{
    public static class Describe
    {
        // The state an animator plays ("Run", or "Run -> Hit" while it cross-fades); "(none)" without a controller or states.
        public static string AnimatorState(Animator a) => a == null ? "(none)" : a.CurrentStateName;
        // A parameter's value as last set (bool, float or int), or null if it was never set and the controller declares none.
        public static object AnimatorParameter(Animator a, string name) => a?.Parameter(Animator.StringToHash(name));
    }
}
