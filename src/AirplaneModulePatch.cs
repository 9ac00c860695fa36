/*
 * Finds the game's ship-module factory by name through reflection and attaches a Harmony postfix
 * to its CreateModuleMb, so each module object it returns can be switched off after the original
 * method has run. ApplyPatches has to run before module objects are created, because objects made
 * earlier are never revisited. For each created object, the postfix asks
 * AirplaneFlightPatch.IsAirplane about the ship, which compares prototype ids by their string
 * form.
 */
using System;
using System.Linq;
using System.Reflection;
using Mafi;
using Mafi.Core.Buildings.Cargo.Ships;
using HarmonyLib;
using UnityEngine;

namespace CargoFlightMod
{
    /// <summary>
    /// Hides the airplane's cargo modules: a postfix on the factory that makes a ship module's
    /// visual object deactivates that object when the ship is the airplane. Other ships' modules
    /// stay visible.
    /// </summary>
    internal static class AirplaneModulePatch
    {
        /// <summary>
        /// Set only at the end of the try block. If the type is missing or an exception is thrown,
        /// it stays false, so a later call tries again. If the type is found but the method is not,
        /// it still becomes true, and later calls do nothing.
        /// </summary>
        private static bool _patched;

        public static void ApplyPatches()
        {
            if (_patched) return;
            try
            {
                var factoryType = AccessTools.TypeByName("Mafi.Unity.Ships.Modules.CargoShipModuleMbFactory");
                if (factoryType == null)
                {
                    Log.Warning("[CargoFlightMod] AirplaneModulePatch: CargoShipModuleMbFactory type not found");
                    return;
                }

                // Static is included along with instance methods. The first method named
                // CreateModuleMb is taken, so with overloads the choice depends on reflection
                // order.
                var createModuleMb = factoryType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                                                .FirstOrDefault(m => m.Name == "CreateModuleMb");
                if (createModuleMb != null)
                {
                    new Harmony("CargoFlightMod.AirplaneModulePatch").Patch(
                        original: createModuleMb,
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(AirplaneModulePatch), nameof(CreateModuleMbPostfix))));
                    Log.Info("[CargoFlightMod] AirplaneModulePatch: patched CargoShipModuleMbFactory.CreateModuleMb");
                }
                else
                {
                    Log.Warning("[CargoFlightMod] AirplaneModulePatch: CreateModuleMb not found");
                }

                // Without this guard, a second call would add a second postfix from the same
                // Harmony id, and it would run on every created module.
                _patched = true;
            }
            catch (Exception e)
            {
                Log.Error("[CargoFlightMod] AirplaneModulePatch.ApplyPatches: " + e);
            }
        }

        /// <summary>
        /// Harmony binds ship by name to the original's parameter.
        /// </summary>
        private static void CreateModuleMbPostfix(CargoShipV2 ship, Component __result)
        {
            // Exceptions are caught here and logged as warnings, so the game's factory call still
            // returns its object when the check fails.
            try
            {
                // The return is typed as Component, so any component result can be deactivated
                // through its GameObject. A null result or a null ship skips the call, since
                // IsAirplane gives false for a null ship.
                if (__result != null && AirplaneFlightPatch.IsAirplane(ship))
                    __result.gameObject.SetActive(false);
            }
            catch (Exception e)
            {
                Log.Warning("[CargoFlightMod] AirplaneModulePatch.CreateModuleMbPostfix: " + e.Message);
            }
        }
    }
}
