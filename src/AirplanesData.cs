using Mafi;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Ids = CargoFlightMod.Ids;

namespace CargoFlightMod
{
    // The cargo airplane that lands at the airport; AirportsData needs it registered first.
    internal class AirplanesData : IModData
    {
        public void RegisterData(ProtoRegistrator registrator)
        {
            // The modules are looked up, so AirplaneModulesData must be registered before this.
            var db = registrator.PrototypesDb;
            var airplane = registrator.CargoShipProtoBuilder.Start(ModTranslation.Get("Cargo Airplane"), Ids.Ships.Airplane)
                .Description(ModTranslation.Str("Airplane__desc", "Cargo airplane that lands at an airport and carries fluid, loose or unit products in up to 4 modules.", "airplane description"))
                .SetCost(Costs.Airplanes.Airplane, false)
                // One module per airport module slot: the airport has 4.
                .SetMaxModulesCount(4)
                .SetAvailableModules(
                    db.GetOrThrow<CargoShipModuleProto>(Ids.Ships.AirplaneFluidModule),
                    db.GetOrThrow<CargoShipModuleProto>(Ids.Ships.AirplaneLooseModule),
                    db.GetOrThrow<CargoShipModuleProto>(Ids.Ships.AirplaneUnitModule))
                .BuildAndAdd();

            Log.Info("[CargoFlightMod] registered CargoShipProto(airplane): " + airplane.Id.ToString() + " max modules=4");
        }
    }
}
