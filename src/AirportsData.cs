/*
 * Registers the airport as a cargo depot prototype. It builds a tall layout from tapered padding
 * rows, plain core rows and one row with a fuel marker, using custom layout tokens, and ties the
 * airport to the airplane cargo ship proto. If that ship proto is not registered yet, nothing is
 * added, so this data must run after the airplane is registered. On success the airport gets a
 * build arrow parameter and joins the same research node as the airport modules.
 */
using System;
using System.Linq;
using System.Numerics;
using Mafi;
using Mafi.Base;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Localization;
using Mafi.Serialization;
using Ids = CargoFlightMod.Ids;

namespace CargoFlightMod
{
    internal class AirportsData : IModData
    {
        /// <summary>
        /// CORE_ROW is a compile-time const, so it is available here even though it is declared
        /// below; the x offset is the row length in three-character groups, rounded down, minus
        /// one, plus 6, and y is fixed at 18.
        /// </summary>
        private static readonly RelTile2i MODULE_ORIGIN =
            new RelTile2i((CORE_ROW.Length / 3 - 1) + 6, 18);
        /// <summary>
        /// Number of padding rows added above and below the core rows.
        /// </summary>
        private const int PADDING_SIZE = 16;
        private const string PADDING_TOKEN = "~~~";
        private const string LAYOUT_BASE =
            "                                                   ";
        private const string CORE_ROW =
            "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!(4)(4)   ";
        /// <summary>
        /// Identical to CORE_ROW except that the last three characters replace the trailing blanks.
        /// </summary>
        private const string CORE_ROW_FUEL =
            "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!{4!(4)(4)<@A";

        // Builds 'size' padding rows: a growing (or shrinking, if reversed) run of tokens,
        // filled up with blanks and followed by the layout base.
        private static string[] CreatePadding(int size, string token, string layoutBase, bool isReversed)
        {
            // For size 16 and not reversed: i = 0 gives idx 1, which the rule below resets to 0
            // (no tokens and 16 blank groups); i = 3 gives 4 tokens and 12 blanks; i = 15 gives 16
            // tokens and no blanks.
            var rows = new string[size];
            for (int i = 0; i < size; i++)
            {
                // When reversed, the run shrinks: i = 0 gives 16 tokens, i = 12 gives 4, and from
                // i = 13 on, idx is at most 3 and becomes 0.
                int idx = isReversed ? size - i : i + 1;
                // Runs of 1 to 3 tokens are suppressed, so padding starts at 4 tokens or not at
                // all.
                if (idx <= 3) idx = 0;
                string paddingPart = "";
                for (int m = 0; m < idx; m++)
                    paddingPart += token;
                string spacePart = "";
                for (int s = 0; s < size - idx; s++)
                    spacePart += "   ";
                rows[i] = paddingPart + spacePart + layoutBase;
            }
            return rows;
        }

        public void RegisterData(ProtoRegistrator registrator)
        {
            // Custom tokens translate layout strings into tile specs; the padding token must be
            // three characters long to line up with the three-character blank groups in
            // CreatePadding.
            var landToken0 = new CustomLayoutToken("~0!", (p, x) => new LayoutTokenSpec(-10, x));
            var landToken1 = new CustomLayoutToken("{0!", (p, x) => new LayoutTokenSpec(-10, x, LayoutTileConstraint.None, null, null, 0));
            var exteriorPaddingToken = new CustomLayoutToken(PADDING_TOKEN, (p, x) => new LayoutTokenSpec(-12, -10));
            // Tiles with no constraint, or with the constraint flag tested here, count as interior
            // for the layout.
            Predicate<LayoutTile> asInterior = x => x.Constraint == LayoutTileConstraint.None ||
                 x.Constraint.HasAnyConstraints((LayoutTileConstraint)2);
            var layoutParams = new EntityLayoutParams(asInterior, new CustomLayoutToken[]
            {
                landToken0,
                landToken1,
                exteriorPaddingToken
            });
            // Five rows: two core rows, the fuel row, then two core rows.
            var fuelRows = Enumerable.Concat(
                Enumerable.Concat(Enumerable.Repeat(CORE_ROW, 2), new string[]
                {
                    CORE_ROW_FUEL
                }), Enumerable.Repeat(CORE_ROW, 2)).ToArray();
            // 16 padding + 40 core + 5 fuel block + 16 padding gives 77 rows, with the fuel row at
            // index 58.
            var layout = Enumerable.Concat(Enumerable.Concat(Enumerable.Concat(CreatePadding(PADDING_SIZE, PADDING_TOKEN, LAYOUT_BASE, isReversed: false), Enumerable.Repeat(CORE_ROW, 40)), fuelRows), CreatePadding(PADDING_SIZE, PADDING_TOKEN, LAYOUT_BASE, isReversed: true)).ToArray();
            CargoShipProto cargoShip;
            // The airport is bound to this ship id below, so without it the method stops before
            // registering anything.
            if (!registrator.PrototypesDb.TryGetProto<CargoShipProto>(Ids.Ships.Airplane, out cargoShip))
            {
                Log.Error("[CargoFlightMod] AirportsData: airplane CargoShipProto not found!");
                return;
            }

            var desc = ModTranslation.Str("Airport__desc", "Once built, a cargo airplane can land here and transfer its cargo via attached airport modules.", "airport description");
            var arrivalDuration = DurationExtensions.Seconds(8);
            var takeOffDuration = DurationExtensions.Seconds(8);
            // 10 + 30 gives an interface range of 40 tiles.
            RelTile1f interfaceRange = new RelTile1f(10) + new RelTile1f(30);

            var airport = registrator.CargoDepotProtoBuilder.Start(
                    ModTranslation.Get("Airport (4 modules)"),
                    Ids.Buildings.Airport)
                .SetCost(Costs.AirportBuildings.Airport, false)
                .Description(desc)
                .SetSlots(MODULE_ORIGIN, 5, 9, 4)
                .SetInterfaceRange(interfaceRange)
                .SetArrivalDepartDurations(arrivalDuration, takeOffDuration)
                .SetCargoShipProtoId(Ids.Ships.Airplane)
                .SetCategories(Mafi.Base.Ids.ToolbarCategories.CargoShips)
                .SetLayout(layoutParams, layout)
                .SetCustomIconPath("Assets/CargoFlightMod/airport_icon.png")
                .SetPrefabPath("Assets/CargoFlightMod/airport.prefab")
                .BuildAndAdd();
            // The parameter is added to the proto returned by BuildAndAdd, after the proto is
            // already registered.
            airport.AddParam(new DrawArrowWileBuildingProtoParam(6f, 0f));

            // Unlock the airport in the existing vehicle+mining research.
            try
            {
                // If the research node is missing, the airport stays registered but has no
                // research unlock, and only a warning is logged.
                registrator.PrototypesDb.GetOrThrow<ResearchNodeProto>(Mafi.Base.Ids.Research.VehicleAndMining)
                    .AddProtoToUnlock(airport, false);
            }
            catch (Exception ex)
            {
                Log.Warning("[CargoFlightMod] airport research unlock failed: " + ex.Message);
            }

            Log.Info("[CargoFlightMod] registered CargoDepotProto(airport): " + airport.Id.ToString() +
                     " slots=5x9/4 modules, land-constraint, layout rows=" + layout.Length);
        }
    }
}
