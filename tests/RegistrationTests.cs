/*
 * Checks what the mod registers: the three airport modules with their product types, the airport
 * with its layout and slots, the airplane with its cost and modules, and the research unlocks. Two
 * tests register into a fresh database to show what a missing dependency does. Without the
 * research node everything is still added, with warnings. Without the airplane proto, the airport
 * is skipped and an error is logged.
 */
using System.Linq;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Xunit;

namespace CargoFlightMod.Tests
{
    public class RegistrationTests
    {
        private static readonly ProtosDb Db = ModHost.Db;

        [Fact]
        public void AirportModules_AreRegisteredWithProductTypesAndUnlockedByResearch()
        {
            var unit = Db.GetOrThrow<CargoDepotModuleProto>(Ids.Buildings.ModuleUnit);
            var loose = Db.GetOrThrow<CargoDepotModuleProto>(Ids.Buildings.ModuleLoose);
            var fluid = Db.GetOrThrow<CargoDepotModuleProto>(Ids.Buildings.ModuleFluid);
            // Assert.Same because ProductType defines no equality, so only the very instances from
            // the product classes count.
            Assert.Same(CountableProductProto.ProductType, unit.ProductType);
            Assert.Same(LooseProductProto.ProductType, loose.ProductType);
            Assert.Same(FluidProductProto.ProductType, fluid.ProductType);
            Assert.Contains(unit, ModHost.Research.ProtosToUnlock);
            Assert.Contains(loose, ModHost.Research.ProtosToUnlock);
            Assert.Contains(fluid, ModHost.Research.ProtosToUnlock);
        }

        [Fact]
        public void WithoutTheResearchNode_EverythingIsStillRegistered_WithWarnings()
        {
            // A fresh database lacks the VehicleAndMining node, and Start only registers, without
            // the two init calls.
            var db = new ProtosDb();
            string log = ModHost.CaptureLog(() => ModHost.Start(db));

            Assert.Contains("AirportModulesData research unlock failed", log);
            Assert.Contains("airport research unlock failed", log);
            Assert.True(db.TryGetProto<CargoDepotModuleProto>(Ids.Buildings.ModuleUnit, out _));
            Assert.True(db.TryGetProto<CargoDepotProto>(Ids.Buildings.Airport, out _));
        }

        [Fact]
        public void Airport_IsRegisteredWithItsLayoutAndSlots()
        {
            var airport = Db.GetOrThrow<CargoDepotProto>(Ids.Buildings.Airport);

            Assert.Equal(77, airport.Layout.Length);
            // The same 4 slots the slot test in PatchTests finds on the airport.
            Assert.Equal(4, airport.ModuleSlots.Length);
            Assert.Contains(airport, ModHost.Research.ProtosToUnlock);
        }

        [Fact]
        public void WithoutTheAirplane_TheAirportIsNotRegistered_AndAnErrorIsLogged()
        {
            var registrator = new ProtoRegistrator(new ProtosDb());
            // Registering the airport data alone fails, so the mod must add the airplane proto
            // before the airport.
            string log = ModHost.CaptureLog(() => registrator.RegisterData<AirportsData>());

            Assert.Contains("ERROR [CargoFlightMod] AirportsData: airplane CargoShipProto not found!", log);
            Assert.False(registrator.PrototypesDb.TryGetProto<CargoDepotProto>(Ids.Buildings.Airport, out _));
        }

        [Fact]
        public void Airplane_IsRegisteredWithItsCostAndThreeModules_AndTheAirportUsesIt()
        {
            var airplane = Db.GetOrThrow<CargoShipProto>(Ids.Ships.Airplane);

            Assert.Same(Costs.Airplanes.Airplane, airplane.Costs);
            Assert.Equal(4, airplane.MaxModulesCount);
            // Assert.Equal compares these sequences in order: fluid, loose, then unit.
            // MaxModulesCount is 4 though there are three module kinds.
            Assert.Equal(
                new[]
                {
                    (Ids.Ships.AirplaneFluidModule.ToString(), FluidProductProto.ProductType),
                    (Ids.Ships.AirplaneLooseModule.ToString(), LooseProductProto.ProductType),
                    (Ids.Ships.AirplaneUnitModule.ToString(), CountableProductProto.ProductType),
                },
                airplane.AvailableModules.Select(m => (m.Id.ToString(), m.ProductType)));
            Assert.All(airplane.AvailableModules, m => Assert.Equal(400, m.Capacity));
            // Ids are compared as strings because the two id types differ and Proto.ID defines no
            // equality.
            Assert.Equal(airplane.Id.ToString(), Db.GetOrThrow<CargoDepotProto>(Ids.Buildings.Airport).CargoShipProtoId.ToString());
        }
    }
}
