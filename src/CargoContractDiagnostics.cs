/*
 * Hooks four contract-shipping methods of the game through Harmony and writes log lines around
 * them, only for ships whose prototype id contains "CargoFlight_Airplane". ApplyPatches finds each
 * target by name through reflection and patches only the ones it finds. The depart and docked
 * postfixes read the ship from the provider's "Ship" field on every call and log every call. The
 * other three hooks go through ShouldLog, which shares a list of seen ids and a counter that caps
 * those entries at 100. Every hook catches its own exceptions, so a logging error never reaches
 * the patched game method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mafi;
using Mafi.Core;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.World.Contracts;
using HarmonyLib;

namespace CargoFlightMod
{
    /// <summary>
    /// Diagnostic patch for contract delivery job debugging.
    /// Adds logging at key points in the CargoShipContractJobProvider lifecycle:
    /// 1. CanBeUsedFor — when a ship is assigned to a contract
    /// 2. IsDepartNowAvailableInternal — when checking if contract ship can depart
    /// 3. HandleDockedInternal — when checking if contract ship is done delivering
    /// 4. CanShipDepartForContract — when checking if ship can carry contract cargo
    /// </summary>
    internal static class CargoContractDiagnostics
    {
        /// <summary>
        /// Ids ShouldLog has seen, in first-seen order; a ship's position here decides whether it
        /// keeps logging. The ids are prototype ids, so all airplanes of one prototype share a
        /// single entry.
        /// </summary>
        private static readonly List<string> _loggedShipIds = new List<string>();
        /// <summary>
        /// Number of entries ShouldLog has let through; static, so it is never reset while the
        /// process runs.
        /// </summary>
        private static int _logCounter = 0;

        /// <summary>
        /// Nothing here records that patching already happened, so each call patches all found
        /// targets again.
        /// </summary>
        public static void ApplyPatches()
        {
            try
            {
                var harmony = new Harmony("CargoFlightMod.ContractDiagnostics");

                // 1. Patch CargoShipContractJobProvider.CanBeUsedFor (static method)
                var canBeUsedForMethod = typeof(CargoShipContractJobProvider)
                    .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "CanBeUsedFor");

                // FirstOrDefault takes the first method with this name, so if there are overloads
                // only one of them is hooked.
                if (canBeUsedForMethod != null)
                {
                    // The prefix logs the ship's state before the call runs; the postfix logs the
                    // result the call returned.
                    harmony.Patch(
                        original: canBeUsedForMethod,
                        prefix: new HarmonyMethod(AccessTools.Method(typeof(CargoContractDiagnostics), nameof(CanBeUsedForPrefix))),
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(CargoContractDiagnostics), nameof(CanBeUsedForPostfix))));
                    Log.Info("[CargoFlightMod] ContractDiagnostics patched CanBeUsedFor");
                }

                // 2. Patch CargoShipContractJobProvider.IsDepartNowAvailableInternal (instance method)
                var isDepartMethod = typeof(CargoShipContractJobProvider)
                    .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == "IsDepartNowAvailableInternal");

                if (isDepartMethod != null)
                {
                    harmony.Patch(
                        original: isDepartMethod,
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(CargoContractDiagnostics), nameof(IsDepartNowAvailablePostfix))));
                    Log.Info("[CargoFlightMod] ContractDiagnostics patched IsDepartNowAvailableInternal");
                }

                // 3. Patch CargoShipContractJobProvider.HandleDockedInternal (instance method)
                var handleDockedMethod = typeof(CargoShipContractJobProvider)
                    .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == "HandleDockedInternal");

                if (handleDockedMethod != null)
                {
                    harmony.Patch(
                        original: handleDockedMethod,
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(CargoContractDiagnostics), nameof(HandleDockedPostfix))));
                    Log.Info("[CargoFlightMod] ContractDiagnostics patched HandleDockedInternal");
                }

                // 4. Patch ContractsManager.CanShipDepartForContract (instance method)
                var canShipDepartMethod = typeof(ContractsManager)
                    .GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == "CanShipDepartForContract");

                if (canShipDepartMethod != null)
                {
                    harmony.Patch(
                        original: canShipDepartMethod,
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(CargoContractDiagnostics), nameof(CanShipDepartPostfix))));
                    Log.Info("[CargoFlightMod] ContractDiagnostics patched CanShipDepartForContract");
                }

                Log.Info("[CargoFlightMod] ContractDiagnostics applied: 4 patches for contract debugging");
            }
            catch (Exception e)
            {
                // An exception here stops the remaining lookups, but patches applied before it
                // stay in place.
                Log.Error("[CargoFlightMod] CargoContractDiagnostics.ApplyPatches: " + e);
            }
        }

        /// <summary>
        /// Harmony binds this parameter by its name, so it must match the original method's
        /// parameter name "ship".
        /// </summary>
        private static void CanBeUsedForPrefix(CargoShipV2 ship)
        {
            try
            {
                if (ship == null) return;
                // This is the prototype id, not a per-ship id, so two airplanes of the same
                // prototype produce the same shipId.
                string shipId = ship.Prototype?.Id.ToString() ?? "unknown";
                if (!shipId.Contains("CargoFlight_Airplane")) return;
                
                if (ShouldLog(shipId))
                {
                    string assignedDepot = "none";
                    if (ship.AssignedDepot.HasValue)
                    {
                        var depot = ship.AssignedDepot.Value;
                        string depotId = depot.Prototype?.Id.ToString() ?? "unknown";
                        // Shows the depot's prototype id plus whether it currently has a contract,
                        // e.g. "X(contract=yes)".
                        assignedDepot = $"{depotId}(contract={(depot.ContractAssigned.HasValue ? "yes" : "no")})";
                    }
                    Log.Info($"[CargoFlightMod] Contract CanBeUsedFor: ship={shipId}, assignedDepot={assignedDepot}, isDocked={ship.IsDocked}, fuel={ship.FuelBuffer.Quantity}");
                }
            }
            catch {}
        }

        /// <summary>
        /// The result is taken by ref but only read, so the original return value passes through
        /// unchanged.
        /// </summary>
        private static void CanBeUsedForPostfix(CargoShipV2 ship, ref bool __result)
        {
            try
            {
                if (ship == null) return;
                string shipId = ship.Prototype?.Id.ToString() ?? "unknown";
                if (!shipId.Contains("CargoFlight_Airplane")) return;
                
                // ShouldLog is called again here, so one CanBeUsedFor call can use two entries:
                // the prefix adds the new id (counter 1), then the postfix finds it at index 0
                // (counter 2).
                if (ShouldLog(shipId))
                {
                    Log.Info($"[CargoFlightMod] Contract CanBeUsedFor result: ship={shipId}, canBeUsed={__result}");
                }
            }
            catch {}
        }

        private static void IsDepartNowAvailablePostfix(CargoShipContractJobProvider __instance, ref bool __result)
        {
            try
            {
                if (__instance == null) return;
                // Access private Ship field via reflection
                var shipField = typeof(CargoShipContractJobProvider)
                    .GetField("Ship", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (shipField == null) return;
                var ship = shipField.GetValue(__instance) as CargoShipV2;
                if (ship == null) return;
                
                string shipId = ship.Prototype?.Id.ToString() ?? "unknown";
                if (!shipId.Contains("CargoFlight_Airplane")) return;
                
                var depotId = ship.AssignedDepot.HasValue ? (ship.AssignedDepot.Value.Prototype?.Id.ToString() ?? "unknown") : "none";
                // This postfix skips ShouldLog, so it logs on every call for matching ships with
                // no cap.
                Log.Info($"[CargoFlightMod] IsDepartNowAvailable: ship={shipId}, result={__result}, depot={depotId}, isDocked={ship.IsDocked}, fuel={ship.FuelBuffer.Quantity}, needsDepart={ship.NeedsToDepart}");
            }
            catch {}
        }

        private static void HandleDockedPostfix(CargoShipContractJobProvider __instance, ref CargoShipAssignedToDockJobProviderBase.DockedStatus __result)
        {
            try
            {
                if (__instance == null) return;
                var shipField = typeof(CargoShipContractJobProvider)
                    .GetField("Ship", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (shipField == null) return;
                var ship = shipField.GetValue(__instance) as CargoShipV2;
                if (ship == null) return;
                
                string shipId = ship.Prototype?.Id.ToString() ?? "unknown";
                if (!shipId.Contains("CargoFlight_Airplane")) return;
                
                int moduleCount = 0;
                // Modules are counted by enumerating; if enumeration throws, the count reached so
                // far is logged.
                try { foreach (var m in ship.NonEmptyModules) moduleCount++; } catch {}
                Log.Info($"[CargoFlightMod] HandleDocked: ship={shipId}, status={__result}, modules={moduleCount}, fuel={ship.FuelBuffer.Quantity}, departureRequested={ship.DepartureRequestedByPlayer}");
            }
            catch {}
        }

        private static void CanShipDepartPostfix(CargoShipV2 ship, ContractProto contract, ref ContractsManager.ShipDepartureCheckResult __result)
        {
            try
            {
                if (ship == null) return;
                string shipId = ship.Prototype?.Id.ToString() ?? "unknown";
                if (!shipId.Contains("CargoFlight_Airplane")) return;
                
                if (ShouldLog(shipId))
                {
                    // A null contract is logged as "null"; missing products show as "?".
                    string contractInfo = contract != null ? $"{contract.Id}(buy={(contract.ProductToBuy?.Id.ToString() ?? "?")}, pay={(contract.ProductToPayWith?.Id.ToString() ?? "?")}, qty={contract.QuantityToPayWith})" : "null";
                    Log.Info($"[CargoFlightMod] CanShipDepartForContract: ship={shipId}, result={__result}, contract={contractInfo}");
                }
            }
            catch {}
        }

        /// <summary>
        /// Decides whether a hook may log. Example: a new id is added and counted. A known id logs
        /// again only if it was among the first ten added. After 100 permitted entries every call
        /// returns false.
        /// </summary>
        private static bool ShouldLog(string shipId)
        {
            // This check runs first, so the list can hold at most 100 ids.
            if (_logCounter >= 100) return false; // Cap at 100 log entries per session
            if (!_loggedShipIds.Contains(shipId))
            {
                _loggedShipIds.Add(shipId);
                _logCounter++;
                return true;
            }
            // Ships among the first ten seen keep logging
            var idx = _loggedShipIds.IndexOf(shipId);
            // idx is always at least 0 here because the id passed the Contains check; only the
            // index limit matters.
            if (idx >= 0 && idx < 10)
            {
                _logCounter++;
                return true;
            }
            return false;
        }
    }
}
