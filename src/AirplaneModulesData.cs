using Mafi;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Ids = CargoFlightMod.Ids;

namespace CargoFlightMod
{
    // The airplane's cargo modules: one per product type, with no graphics of their own
    // (AirplaneModulePatch hides what the game still draws for them).
    internal class AirplaneModulesData : IModData
    {
        /// <summary>
        /// The capacity of the airport modules the airplane exchanges its cargo with.
        /// </summary>
        private const int CAPACITY = 400;

        public void RegisterData(ProtoRegistrator registrator)
        {
            var builder = registrator.CargoShipModuleProtoBuilder;

            builder.Start(ModTranslation.Get("Airplane Fluid Module"), Ids.Ships.AirplaneFluidModule)
                .SetProductType(FluidProductProto.ProductType)
                .SetCapacity(CAPACITY)
                .BuildAndAdd();

            builder.Start(ModTranslation.Get("Airplane Loose Module"), Ids.Ships.AirplaneLooseModule)
                .SetProductType(LooseProductProto.ProductType)
                .SetCapacity(CAPACITY)
                .BuildAndAdd();

            builder.Start(ModTranslation.Get("Airplane Unit Module"), Ids.Ships.AirplaneUnitModule)
                .SetProductType(CountableProductProto.ProductType)
                .SetCapacity(CAPACITY)
                .BuildAndAdd();

            Log.Info("[CargoFlightMod] registered 3 invisible airplane modules: fluid, loose, unit (capacity " + CAPACITY + ")");
        }
    }
}
