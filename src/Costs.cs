/*
 * Build and upkeep cost templates for the airport, the airplane and the three airport modules,
 * built with the base game's cost builders.
 */
using Mafi;
using Mafi.Base;
using Mafi.Core.Prototypes;

namespace CargoFlightMod
{
    public static class Costs
    {
        public static class AirportBuildings
        {
            /// <summary>
            /// Construction points (CP2 tier) plus concrete.
            /// </summary>
            public static readonly EntityCostsTpl Airport = Mafi.Base.Costs.Build.CP2(120).Concrete(240);
        }

        public static class Airplanes
        {
            public static readonly EntityCostsTpl Airplane =
                Mafi.Base.Costs.Build.CP(300)
                    .Product(150, Mafi.Base.Ids.Products.VehicleParts)
                    .Product(120, Mafi.Base.Ids.Products.Steel)
                    .Product(60, Mafi.Base.Ids.Products.MechanicalParts)
                    .Product(20, Mafi.Base.Ids.Products.Electronics);
        }

        public static class AirportModules
        {
            /// <summary>
            /// The three module templates hold the same values but are separate fields, so changing
            /// one leaves the others as they are.
            /// </summary>
            public static readonly EntityCostsTpl UnitModule =
                Mafi.Base.Costs.Build.CP2(40).Workers(3).MaintenanceT1(2);

            public static readonly EntityCostsTpl LooseModule =
                Mafi.Base.Costs.Build.CP2(40).Workers(3).MaintenanceT1(2);

            public static readonly EntityCostsTpl FluidModule =
                Mafi.Base.Costs.Build.CP2(40).Workers(3).MaintenanceT1(2);
        }
    }
}
