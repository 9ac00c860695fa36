using System;
using System.Linq;
using System.Reflection;
using Mafi;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Unity.Ships;
using HarmonyLib;
using UnityEngine;

namespace CargoFlightMod
{
    /// <summary>
    /// Flies the airplane. The airport has no ocean docking path, so this postfix on the cargo ship
    /// visual's render update brings the airplane down a straight glide path while it arrives and
    /// climbs it away on the same line while it departs. Other ships are left as the game set them.
    /// </summary>
    internal static class AirplaneFlightPatch
    {
        /// <summary>
        /// Height above the airport where the glide path starts, in world units.
        /// </summary>
        public const float GlideHeight = 40f;

        /// <summary>
        /// Ground distance from the start of the glide path to the airport, in world units.
        /// </summary>
        public const float GlideLength = 240f;

        private static bool _patched;

        public static void ApplyPatches()
        {
            if (_patched) return;
            try
            {
                var shipMbType = AccessTools.TypeByName("Mafi.Unity.Ships.CargoShipMb");
                if (shipMbType == null)
                {
                    Log.Warning("[CargoFlightMod] AirplaneFlightPatch: CargoShipMb type not found");
                    return;
                }

                var renderUpdate = shipMbType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                             .FirstOrDefault(m => m.Name == "RenderUpdate");
                if (renderUpdate != null)
                {
                    new Harmony("CargoFlightMod.AirplaneFlightPatch").Patch(
                        original: renderUpdate,
                        postfix: new HarmonyMethod(AccessTools.Method(typeof(AirplaneFlightPatch), nameof(RenderUpdatePostfix))));
                    Log.Info("[CargoFlightMod] AirplaneFlightPatch: patched CargoShipMb.RenderUpdate");
                }
                else
                {
                    Log.Warning("[CargoFlightMod] AirplaneFlightPatch: RenderUpdate not found");
                }

                // Harmony would run a postfix applied twice twice, moving the airplane twice as far.
                _patched = true;
            }
            catch (Exception e)
            {
                Log.Error("[CargoFlightMod] AirplaneFlightPatch.ApplyPatches: " + e);
            }
        }

        internal static bool IsAirplane(CargoShipV2 ship) =>
            ship?.Prototype?.Id.ToString() == Ids.Ships.Airplane.ToString();

        private static void RenderUpdatePostfix(CargoShipMb __instance)
        {
            try
            {
                var ship = __instance.Ship;
                if (!IsAirplane(ship)) return;

                // Level: no wave roll, the heading stays.
                var model = __instance.transform;
                float heading = model.localEulerAngles.y;
                model.localEulerAngles = new Vector3(0f, heading, 0f);

                if (!ship.AssignedDepot.HasValue) return;
                var depot = ship.AssignedDepot.Value.Prototype;
                // Share of the glide path between the airplane and the airport: 1 at its far end, 0
                // on the ground. The path comes in from behind the airplane and goes on ahead of it.
                float share, direction;
                if (ship.State == CargoShipV2.ShipState.Arriving)
                {
                    share = TimeShare(ship.TransitTimeLeft, depot.ArrivalDuration);
                    direction = -1f;
                }
                else if (ship.State == CargoShipV2.ShipState.Departing)
                {
                    share = 1f - TimeShare(ship.TransitTimeLeft, depot.DepartureDuration);
                    direction = 1f;
                }
                else
                {
                    return; // docked: on the ground where the game put it
                }

                double yaw = heading * Math.PI / 180.0;
                var ahead = new Vector3((float)Math.Sin(yaw), 0f, (float)Math.Cos(yaw));
                model.localPosition = model.localPosition + ahead * (direction * GlideLength * share) + new Vector3(0f, GlideHeight * share, 0f);
            }
            catch (Exception e)
            {
                Log.Warning("[CargoFlightMod] AirplaneFlightPatch.RenderUpdatePostfix: " + e.Message);
            }
        }

        private static float TimeShare(Duration left, Duration total) =>
            total.Seconds > 0f ? Math.Max(0f, Math.Min(1f, left.Seconds / total.Seconds)) : 0f;
    }
}
