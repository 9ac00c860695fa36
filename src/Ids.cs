/*
 * Fixed string ids for the airport depot, its three modules, the airplane, its three cargo modules
 * and the airplane group. These strings are the link between prototype registration and other code
 * that matches on them.
 */
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Entities.Dynamic;

namespace CargoFlightMod
{
    public static class Ids
    {
        public static class Buildings
        {
            // Parent building/depot.
            public static readonly CargoDepotProto.ID Airport =
                new CargoDepotProto.ID("CargoFlight_Airport");

            public static readonly CargoDepotModuleProto.ID ModuleUnit =
                new CargoDepotModuleProto.ID("CargoFlight_ModuleUnit");

            public static readonly CargoDepotModuleProto.ID ModuleLoose =
                new CargoDepotModuleProto.ID("CargoFlight_ModuleLoose");

            public static readonly CargoDepotModuleProto.ID ModuleFluid =
                new CargoDepotModuleProto.ID("CargoFlight_ModuleFluid");
        }

        public static class Ships
        {
            /// <summary>
            /// CargoContractDiagnostics only logs ships whose prototype id contains this exact
            /// string, so renaming it stops that logging.
            /// </summary>
            public static readonly DynamicEntityProto.ID Airplane =
                new DynamicEntityProto.ID("CargoFlight_Airplane");

            /// <summary>
            /// These module ids also start with "CargoFlight_Airplane", so any substring check on
            /// that prefix matches them as well.
            /// </summary>
            public static readonly Mafi.Core.Prototypes.Proto.ID AirplaneFluidModule =
                new Mafi.Core.Prototypes.Proto.ID("CargoFlight_AirplaneFluidModule");

            public static readonly Mafi.Core.Prototypes.Proto.ID AirplaneLooseModule =
                new Mafi.Core.Prototypes.Proto.ID("CargoFlight_AirplaneLooseModule");

            public static readonly Mafi.Core.Prototypes.Proto.ID AirplaneUnitModule =
                new Mafi.Core.Prototypes.Proto.ID("CargoFlight_AirplaneUnitModule");
        }

        public static class Vehicles
        {
            // Backward compatible alias.
            public static readonly DynamicEntityProto.ID Airplane = Ships.Airplane;
        }

        public static class VehicleGroups
        {
            // Vehicle-group/airplane-selection category.
            public static readonly Mafi.Core.Prototypes.Proto.ID AirplaneGroup =
                new Mafi.Core.Prototypes.Proto.ID("CargoFlight_Airplanes");
        }
    }
}
