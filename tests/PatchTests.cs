/*
 * Checks the game methods the mod patches by calling them directly on objects built in memory,
 * after ModHost has loaded the mod. The covered behaviour is radar dish rotation, the airplane's
 * glide and climb, hidden cargo modules, module slots and contract logging. Most tests also run
 * the same method on an ordinary ship or depot to show that the patch leaves it as the game has
 * it.
 */
using System.Linq;
using Mafi;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Maths;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.World.Contracts;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.Ships;
using Mafi.Unity.Ships.Modules;
using UnityEngine;
using Xunit;
using ShipState = Mafi.Core.Buildings.Cargo.Ships.CargoShipV2.ShipState;

namespace CargoFlightMod.Tests
{
    /// <summary>
    /// The game methods that the mod patches, run after the mod's Initialize (in ModHost).
    /// </summary>
    public class PatchTests
    {
        /// <summary>
        /// Taken from ModHost, whose static constructor loads the mod on first use, so the protos
        /// the mod registered are here.
        /// </summary>
        private static readonly ProtosDb Db = ModHost.Db;

        [Fact]
        public void RadarDish_GetsOneRotator_Turning60DegreesPerSecond()
        {
            var model = new GameObject("Airport");
            var mast = new GameObject("Radar_1B");
            var dish = new GameObject("Radar_1B_Dish");
            mast.transform.SetParent(model.transform);
            dish.transform.SetParent(mast.transform);
            var mb = model.AddComponent<StaticEntityMb>();
            // Initialize runs twice on purpose. A second rotator would also get the Update below
            // through SendMessage and double the turn to 60 degrees.
            mb.Initialize(null);
            mb.Initialize(null);

            Time.deltaTime = 0.5f;
            // With deltaTime 0.5 s at 60 degrees per second, one Update turns the dish 30 degrees
            // about Y, the heading.
            dish.SendMessage("Update");

            Assert.Equal(30f, dish.transform.localEulerAngles.y, 3);
            // The mast stays still: only the dish object gets the rotator.
            Assert.Null(mast.GetComponent<RadarRotateComp>());
        }

        [Fact]
        public void Airplane_GlidesDownWhileArriving_SitsLevelDocked_ClimbsWhileDeparting()
        {
            var plane = ModHost.Airplane();
            plane.AssignedDepot = ModHost.Airport(new Tile3i(0, 0, 0));
            plane.Position = new Tile3i(10, 20, 5);
            var mb = new GameObject("Airplane").AddComponent<CargoShipMb>();
            mb.Ship = plane;
            // Sets the state and seconds left, renders, and checks that the airplane never takes
            // the wave roll. The returned position has the ship's height in y, because Unity's Y
            // is up; game position (10, 20, 5) maps to (10, 5, 20).
            Vector3 Render(ShipState state, int secondsLeft)
            {
                plane.State = state;
                plane.TransitTimeLeft = secondsLeft.Seconds();
                mb.RenderUpdate();
                Assert.Equal(0f, mb.transform.localEulerAngles.z);
                return mb.transform.localPosition;
            }

            const float h = AirplaneFlightPatch.GlideHeight, l = AirplaneFlightPatch.GlideLength;
            // While arriving, height falls as time runs out: 8 s left gives 5 + GlideHeight, 4 s
            // gives 5 + GlideHeight / 2, and 0 s gives the ship's own 5.
            Assert.Equal(new[] { 5 + h, 5 + h / 2, 5 }, new[] { 8, 4, 0 }.Select(s => Render(ShipState.Arriving, s).y));
            // Halfway through arriving, the plane is still half a GlideLength short of its spot
            // along game Y.
            Assert.Equal(20 - l / 2, Render(ShipState.Arriving, 4).z);
            Assert.Equal(new Vector3(10, 5, 20), Render(ShipState.Docked, 0));
            // Departing mirrors arriving: the plane climbs from 5 to 5 + GlideHeight and ends a
            // full GlideLength past its spot.
            Assert.Equal(new[] { 5, 5 + h / 2, 5 + h }, new[] { 8, 4, 0 }.Select(s => Render(ShipState.Departing, s).y));
            Assert.Equal(20 + l, Render(ShipState.Departing, 0).z);

            // An ordinary ship at the same spot and state keeps the game's behaviour: no glide
            // offset, and the wave roll is back.
            var ship = ModHost.OrdinaryShip();
            ship.AssignedDepot = plane.AssignedDepot;
            ship.Position = plane.Position;
            ship.State = ShipState.Arriving;
            mb.Ship = ship;
            mb.RenderUpdate();
            Assert.Equal(new Vector3(10, 5, 20), mb.transform.localPosition);
            Assert.Equal(CargoShipMb.WAVE_ROLL, mb.transform.localEulerAngles.z);
        }

        [Fact]
        public void AirplaneModules_AreHidden_OtherShipsModulesShown()
        {
            var factory = new CargoShipModuleMbFactory();
            var plane = ModHost.Airplane();
            // One of the airplane's own module protos; the same module is then made for both
            // ships.
            var module = new CargoShipModule(plane.Prototype.AvailableModules[0]);

            // The same module is hidden on the airplane and shown on the ordinary ship, so hiding
            // depends on the ship, not the module. A null parent is accepted because SetParent
            // handles null.
            Assert.False(factory.CreateModuleMb(plane, module, null).gameObject.activeSelf);
            Assert.True(factory.CreateModuleMb(ModHost.OrdinaryShip(), module, null).gameObject.activeSelf);
        }

        [Fact]
        public void ModuleSlots_AirportModulesOnlyOnAirports_OthersOnlyOnOrdinaryDepots()
        {
            var airport = ModHost.Airport(new Tile3i(0, 0, 0));
            // This depot proto comes from a separate, empty database, so it is not one of the
            // mod's protos; the fresh registrator only provides its builder.
            var depotProto = new ProtoRegistrator(new ProtosDb()).CargoDepotProtoBuilder
                .Start("Cargo depot", new CargoDepotProto.ID("CargoDepot")).SetSlots(new RelTile2i(0, 0), 5, 9, 2).BuildAndAdd();
            var depot = new CargoDepot(depotProto, new Tile3i(500, 0, 0));
            var airportModule = Db.GetOrThrow<CargoDepotModuleProto>(Ids.Buildings.ModuleLoose);
            var depotModule = new CargoDepotModuleProto(new CargoDepotModuleProto.ID("CargoDepotModuleLoose"), "Loose module");
            // The validator sees both buildings at once, so the asserts show that each module kind
            // is steered to its own building's slots.
            var validator = new CargoDepotModulesSlotBasedValidator(airport, depot);

            var airportSlots = validator.GetAvailableSlots(airportModule);
            // The airport's 4 slots, all left of the depot at X = 500.
            Assert.Equal(4, airportSlots.Length);
            Assert.All(airportSlots, s => Assert.True(s.Position.X < 500));
            var depotSlots = validator.GetAvailableSlots(depotModule);
            Assert.Equal(2, depotSlots.Length);
            Assert.All(depotSlots, s => Assert.Equal(500, s.Position.X));
            // With only an ordinary depot in view, an airport module has nowhere to go.
            Assert.Equal(0, new CargoDepotModulesSlotBasedValidator(depot).GetAvailableSlots(airportModule).Length);
        }

        [Fact]
        public void ContractDiagnostics_LogTheAirplanesJobs_NotOtherShips()
        {
            var airport = ModHost.Airport(new Tile3i(0, 0, 0));
            // Any assigned contract makes the log show contract=yes; the constructor arguments
            // don't matter here.
            airport.ContractAssigned = new ContractProto(new Proto.ID("Contract"), null, null, 10);
            var plane = ModHost.Airplane();
            plane.AssignedDepot = airport;
            var ship = ModHost.OrdinaryShip();
            ship.AssignedDepot = airport;

            string log = ModHost.CaptureLog(() => CargoShipContractJobProvider.CanBeUsedFor(plane));
            Assert.Contains("Contract CanBeUsedFor: ship=CargoFlight_Airplane, assignedDepot=CargoFlight_Airport(contract=yes)", log);
            Assert.Contains("Contract CanBeUsedFor result: ship=CargoFlight_Airplane, canBeUsed=True", log);
            // An exactly empty log proves the diagnostics write nothing for ships that aren't the
            // airplane.
            Assert.Equal("", ModHost.CaptureLog(() => CargoShipContractJobProvider.CanBeUsedFor(ship)));

            plane.State = ShipState.Docked;
            // A docked airplane still logs its depart check, here with result False.
            log = ModHost.CaptureLog(() => new CargoShipContractJobProvider(plane).IsDepartNowAvailable());
            Assert.Contains("IsDepartNowAvailable: ship=CargoFlight_Airplane, result=False, depot=CargoFlight_Airport, isDocked=True", log);
        }
    }
}
