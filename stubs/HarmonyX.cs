// Stand-in for HarmonyX, the Harmony that BepInEx ships: its Harmony.UnpatchSelf(), which Lib.Harmony
// lacks, handed on to Lib.Harmony's UnpatchAll for this instance's id.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
