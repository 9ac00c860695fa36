/*
 * Builds one shared prototype database by loading the mod once, and gives tests entities made from
 * its protos plus a way to capture console output. The static constructor runs on first use of
 * ModHost. It adds the research node before registration so the mod can attach its unlocks to it,
 * then calls EarlyInit and Initialize. Start alone only registers, for tests that need a fresh
 * database.
 */
using System;
using System.IO;
using Mafi;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Maths;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Xunit;

// ModTranslation, Harmony's patches and the console that the log writes to are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CargoFlightMod.Tests
{
    /// <summary>
    /// Loads the mod once, as the game (and the example) does: research node, RegisterPrototypes,
    /// EarlyInit, Initialize.
    /// </summary>
    internal static class ModHost
    {
        public static readonly ProtosDb Db = new ProtosDb();
        public static readonly ResearchNodeProto Research = new ResearchNodeProto(Mafi.Base.Ids.Research.VehicleAndMining, "Research");

        static ModHost()
        {
            Db.Add(Research);
            var mod = Start(Db);
            mod.EarlyInit(new DependencyResolver());
            mod.Initialize(new DependencyResolver(), false);
        }

        public static IMod Start(ProtosDb db)
        {
            // The test output folder serves as the mod's root, the same folder TranslationTests
            // reloads from when it finishes.
            IMod mod = new CargoFlightMod(new ModManifest(AppContext.BaseDirectory));
            mod.RegisterPrototypes(new ProtoRegistrator(db));
            return mod;
        }

        public static CargoDepot Airport(Tile3i position) =>
            new CargoDepot(Db.GetOrThrow<CargoDepotProto>(Ids.Buildings.Airport), position);

        public static CargoShipV2 Airplane() => new CargoShipV2(Db.GetOrThrow<CargoShipProto>(Ids.Ships.Airplane));

        /// <summary>
        /// This proto's id is none the mod registers and it never enters Db, so it stands for any
        /// ship that isn't the airplane.
        /// </summary>
        public static CargoShipV2 OrdinaryShip() =>
            new CargoShipV2(new CargoShipProto(new Mafi.Core.Entities.Dynamic.DynamicEntityProto.ID("CargoShip"), "Cargo ship"));

        public static string CaptureLog(Action action)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // Console.Out is put back in finally even when the action throws, so one failing
            // capture can't swallow later output.
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }
    }
}
