/*
 * Makes radar dishes spin. A postfix on the game's StaticEntityMb.Initialize walks the transform
 * tree of each entity as it is initialized and adds RadarRotateComp to any child whose name is
 * listed in RADAR_NAMES. That component's Update then turns the dish every frame. The target type
 * is found by full name across the loaded assemblies. The postfix runs for every static entity,
 * not only the airport; only the name match limits which objects get the component.
 */
using System;
using System.Linq;
using System.Reflection;
using Mafi;
using Mafi.Unity;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.InputControl;
using HarmonyLib;
using UnityEngine;

namespace CargoFlightMod
{
    /// <summary>
    /// MonoBehaviour that rotates a radar dish on the Y axis at a constant speed.
    /// </summary>
    public class RadarRotateComp : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Degrees per second about the Y axis. Example: at 60 fps deltaTime is about 0.0167,
        /// giving 1 degree per frame and a full turn in 6 seconds.
        /// </summary>
        public float RotateSpeed = 60f;

        private void Update()
        {
            transform.Rotate(0f, RotateSpeed * UnityEngine.Time.deltaTime, 0f);
        }
    }

    /// <summary>
    /// Patch to add rotation to radar models in the CargoFlightMod airport building.
    /// We search the transform tree by name.
    /// </summary>
    internal static class RadarRotatePatch
    {
        /// <summary>
        /// Matched against Transform.name exactly, so the match is case-sensitive and a renamed
        /// model child is skipped.
        /// </summary>
        private static readonly string[] RADAR_NAMES = new[] { "Radar_1B_Dish" };
        private static bool _patched;

        public static void ApplyPatches()
        {
            // Stops a second patch on repeated Initialize calls from the mod.
            if (_patched) return;
            try
            {
                // The type is looked up by name, so the patch does nothing when no loaded assembly
                // defines it.
                var staticEntityMbType = FindType("Mafi.Unity.Entities.Static.StaticEntityMb");
                if (staticEntityMbType == null)
                {
                    Log.Warning("[CargoFlightMod] RadarRotatePatch: StaticEntityMb type not found");
                    return;
                }

                var harmony = new Harmony("CargoFlightMod.RadarRotatePatch");

                // Public Initialize(ILayoutEntity) method on StaticEntityMb
                var initMethod = staticEntityMbType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                                                   .FirstOrDefault(m => m.Name == "Initialize"
                                                                     && m.GetParameters().Length == 1
                                                                     && m.GetParameters()[0].ParameterType.Name == "ILayoutEntity");

                if (initMethod != null)
                {
                    harmony.Patch(
                        original: initMethod,
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(RadarRotatePatch), nameof(InitializePostfix))));
                    Log.Info("[CargoFlightMod] RadarRotatePatch: patched StaticEntityMb.Initialize");
                }
                else
                {
                    Log.Warning("[CargoFlightMod] RadarRotatePatch: Initialize(ILayoutEntity) not found");
                }

                // Set even when the method was not found, so later calls do not retry.
                _patched = true;
            }
            catch (Exception e)
            {
                Log.Error("[CargoFlightMod] RadarRotatePatch.ApplyPatches: " + e);
            }
        }

        /// <summary>
        /// Postfix for StaticEntityMb.Initialize(ILayoutEntity).
        /// We search the transform tree by name and add RadarRotateComp so radars rotate.
        /// </summary>
        private static void InitializePostfix(object __instance)
        {
            try
            {
                var mb = __instance as UnityEngine.MonoBehaviour;
                if (mb == null) return;
                // The root is depth 0 and children are searched down to depth 5; deeper nodes are
                // skipped.
                SearchForRadars(mb.transform, 0, 5);
            }
            catch (Exception e)
            {
                Log.Warning("[CargoFlightMod] RadarRotatePatch.InitializePostfix: " + e.Message);
            }
        }

        private static void SearchForRadars(Transform t, int depth, int maxDepth)
        {
            if (depth > maxDepth) return;
            // Children of a matched radar are not searched.
            if (TryAddRadarComp(t)) return; // found radar - don't recurse further
            for (int i = 0; i < t.childCount; i++)
                SearchForRadars(t.GetChild(i), depth + 1, maxDepth);
        }

        /// <summary>Returns true if the transform was a radar and we handled it.</summary>
        private static bool TryAddRadarComp(Transform t)
        {
            if (System.Array.IndexOf(RADAR_NAMES, t.name) < 0) return false;
            // Prevents a second component, and so double speed, if Initialize runs again on the
            // same object.
            if (t.GetComponent<RadarRotateComp>() == null)
            {
                t.gameObject.AddComponent<RadarRotateComp>();
                Log.Info($"[CargoFlightMod] RadarRotatePatch: added RadarRotateComp to '{t.name}'");
            }
            return true;
        }

        private static Type FindType(string fullName)
        {
            // The first assembly that defines the name wins; returns null when none does.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}
