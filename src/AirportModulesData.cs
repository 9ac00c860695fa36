/*
 * Registers the three airport module prototypes (unit, loose and fluid) through the game's cargo
 * depot module builder and adds them to an existing research node so they unlock with it. All
 * three share the same capacity, exchange parameters, crane power and toolbar category. They
 * differ in layout, product type, cost entry, prefab, crane graphics and icon. Their ids are the
 * same Ids.Buildings values that AirportModuleValidator uses to route these modules only to
 * airports.
 */
using System;
using System.Numerics;
using Mafi;
using Mafi.Base;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Buildings;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Products;
using Mafi.Localization;
using Mafi.Serialization;
using Ids = CargoFlightMod.Ids;

namespace CargoFlightMod
{
    // Airport module protos: unit, loose and fluid modules.
    internal class AirportModulesData : IModData
    {
        // T1 icons
        private const string ICON_UNIT_T1 = "Assets/Unity/Generated/Icons/LayoutEntity/CargoDepotModuleUnitT1.png";
        /// <summary>
        /// Icon paths point at the game's generated icons for its own depot modules, so these
        /// modules reuse those images.
        /// </summary>
        private const string ICON_LOOSE_T1 = "Assets/Unity/Generated/Icons/LayoutEntity/CargoDepotModuleLooseT1.png";
        private const string ICON_FLUID_T1 = "Assets/Unity/Generated/Icons/LayoutEntity/CargoDepotModuleFluidT1.png";

        public void RegisterData(ProtoRegistrator registrator)
        {
            // One builder is reused; each Start call begins a separate proto chain that
            // BuildAndAdd finishes and registers.
            var builder = registrator.CargoDepotModuleProtoBuilder;

            // The unit module accepts CountableProductProto products; the other two chains set the
            // loose and fluid product types.
            var unitModule = builder.Start(ModTranslation.Get("Airport Unit Module (S)"), Ids.Buildings.ModuleUnit)
                .Description(ModTranslation.Str("AirportModuleUnit__desc", "Airport module for transferring units of products (such as construction parts). It can be built in any empty slot of an airport.", "airport unit module description"))
                .SetLayout("[3][3][3][3][3][3][3][3][3][3]   ", "[4][4][4][4][4][4][4][4][4][4]+#X", "[4][4][4][4][4][4][4][4][4][4]   ", "[4][4][4][4][4][4][4][4][4][4]+#Y", "[3][3][3][3][3][3][3][3][3][3]   ")
                .SetCapacity(400)
                .SetExchangeParams(25, DurationExtensions.Seconds(12))
                .SetProductType(CountableProductProto.ProductType)
                .SetPowerConsumedByCrane(ElectricityExtensions.Kw(150))
                .SetCost(Costs.AirportModules.UnitModule, false)
                .SetPrefabPath("Assets/CargoFlightMod/Module_Countable_T1 Variant.prefab")
                .SetCraneGraphics("Assets/CargoFlightMod/trigger mechanism Variant.prefab", PercentExtensions.Percent(85))
                .SetCustomIconPath(ICON_UNIT_T1)
                .SetCategories(Mafi.Base.Ids.ToolbarCategories.CargoShips)
                .BuildAndAdd();

            // Its layout differs from the unit module's in its last two tile columns and in the
            // marker characters on the second and fourth rows.
            var looseModule = builder.Start(ModTranslation.Get("Airport Loose Module (S)"), Ids.Buildings.ModuleLoose)
                .Description(ModTranslation.Str("AirportModuleLoose__desc", "Airport module for transferring loose materials (such as coal, ore). It can be built in any empty slot of an airport.", "airport loose module description"))
                .SetLayout("[4][4][4][4][4][4][4][4][5][4]   ", "[4][4][4][4][4][4][4][4][6][5]+~X", "[4][4][4][4][4][4][4][4][6][6]   ", "[4][4][4][4][4][4][4][4][6][5]+~Y", "[4][4][4][4][4][4][4][4][5][4]   ")
                .SetCapacity(400)
                .SetExchangeParams(25, DurationExtensions.Seconds(12))
                .SetProductType(LooseProductProto.ProductType)
                .SetPowerConsumedByCrane(ElectricityExtensions.Kw(150))
                .SetCost(Costs.AirportModules.LooseModule, false)
                .SetPrefabPath("Assets/CargoFlightMod/Module_Loose_T1 Variant.prefab")
                .SetCraneGraphics("Assets/CargoFlightMod/trigger mechanism Variant.prefab", PercentExtensions.Percent(81))
                .SetCustomIconPath(ICON_LOOSE_T1)
                .SetCategories(Mafi.Base.Ids.ToolbarCategories.CargoShips)
                .BuildAndAdd();

            // Unlike the other two, this module uses SetPumpCraneGraphics with no percentage
            // argument.
            var fluidModule = builder.Start(ModTranslation.Get("Airport Fluid Module (S)"), Ids.Buildings.ModuleFluid)
                .Description(ModTranslation.Str("AirportModuleFluid__desc", "Airport module for transferring fluid materials (such as oil, water). It can be built in any empty slot of an airport.", "airport fluid module description"))
                .SetLayout("[5][5][5][5][5][5][5][5][5][4]   ", "[5][5][5][5][5][5][5][5][6][4]+@X", "[5][5][5][5][5][5][5][5][6][6]   ", "[5][5][5][5][5][5][5][5][6][4]+@Y", "[5][5][5][5][5][5][5][5][5][4]   ")
                .SetCapacity(400)
                .SetExchangeParams(25, DurationExtensions.Seconds(12))
                .SetProductType(FluidProductProto.ProductType)
                .SetPowerConsumedByCrane(ElectricityExtensions.Kw(150))
                .SetCost(Costs.AirportModules.FluidModule, false)
                .SetPrefabPath("Assets/CargoFlightMod/Module_Gas_T1 Variant.prefab")
                .SetPumpCraneGraphics("Assets/CargoFlightMod/trigger mechanism Variant.prefab")
                .SetCustomIconPath(ICON_FLUID_T1)
                .SetCategories(Mafi.Base.Ids.ToolbarCategories.CargoShips)
                .BuildAndAdd();

            // Unlock in the existing vehicle+mining research.
            try
            {
                // GetOrThrow throws if the node is missing; the catch keeps the modules registered
                // but leaves them without a research unlock.
                var research = registrator.PrototypesDb.GetOrThrow<ResearchNodeProto>(Mafi.Base.Ids.Research.VehicleAndMining);
                research.AddProtoToUnlock(unitModule, false);
                research.AddProtoToUnlock(looseModule, false);
                research.AddProtoToUnlock(fluidModule, false);
            }
            catch (Exception ex)
            {
                Log.Warning("[CargoFlightMod] AirportModulesData research unlock failed: " + ex.Message);
            }

            // The message is fixed text and is logged even when the research unlock above failed.
            Log.Info("[CargoFlightMod] registered 3 CargoDepotModuleProto (original T1 layouts/prefabs/cranes): unit, loose, fluid");
        }
    }
}
