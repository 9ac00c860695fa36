// Stand-in for the host game's API (the game is not here): layouts, cargo depots and their
// modules, the slot validator, cargo ships, their contract jobs and the contracts manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Maths;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.World.Contracts;

namespace Mafi.Core.Entities.Static.Layout
{
    [Flags]
    public enum LayoutTileConstraint { None = 0 }

    public static class LayoutTileConstraintExtensions
    {
        public static bool HasAnyConstraints(this LayoutTileConstraint constraint, LayoutTileConstraint any) => (constraint & any) != 0;
    }

    public struct LayoutTile
    {
        public LayoutTileConstraint Constraint;
    }

    public struct LayoutTokenSpec
    {
        public readonly int HeightFrom, HeightTo;
        public readonly LayoutTileConstraint Constraint;

        public LayoutTokenSpec(int heightFrom, int heightTo, LayoutTileConstraint constraint = LayoutTileConstraint.None,
            int? minTerrainHeight = null, int? maxTerrainHeight = null, int extraHeight = 0)
        {
            HeightFrom = heightFrom;
            HeightTo = heightTo;
            Constraint = constraint;
        }
    }

    public class CustomLayoutToken
    {
        public readonly string Token;
        public readonly Func<EntityLayoutParams, int, LayoutTokenSpec> Spec;
        public CustomLayoutToken(string token, Func<EntityLayoutParams, int, LayoutTokenSpec> spec) { Token = token; Spec = spec; }
    }

    public class EntityLayoutParams
    {
        public readonly Predicate<LayoutTile> IsInterior;
        public readonly CustomLayoutToken[] CustomTokens;
        public EntityLayoutParams(Predicate<LayoutTile> isInterior, CustomLayoutToken[] customTokens) { IsInterior = isInterior; CustomTokens = customTokens; }
    }

    public interface ILayoutEntity { }

    public class TileTransform
    {
        public TileTransform(Tile3i position) { Position = position; }
        public Tile3i Position { get; }
    }

    public struct LayoutEntitySlot
    {
        public LayoutEntitySlot(Tile3i position, RelTile3i offset, bool isReflected) { Position = position; }
        public Tile3i Position { get; }
    }
}

namespace Mafi.Core.Entities
{
    /// <summary>Proto param: an arrow drawn while the building is placed.</summary>
    public class DrawArrowWileBuildingProtoParam
    {
        public readonly float ArrowLength, ArrowOffset;
        public DrawArrowWileBuildingProtoParam(float arrowLength, float arrowOffset) { ArrowLength = arrowLength; ArrowOffset = arrowOffset; }
    }
}

namespace Mafi.Core.Entities.Dynamic
{
    public class DynamicEntityProto : Proto
    {
        public new class ID : Proto.ID { public ID(string value) : base(value) { } }
        public DynamicEntityProto(ID id, string name) : base(id, name) { }
    }
}

namespace Mafi.Core.Buildings.Cargo
{
    public class CargoDepotProto : Proto
    {
        public new class ID : Proto.ID { public ID(string value) : base(value) { } }
        public CargoDepotProto(ID id, string name) : base(id, name) { }

        public ImmutableArray<CargoDepotModuleSlot> ModuleSlots { get; internal set; }
        public RelTile2i ModuleSlotSize;
        public RelTile1f InterfaceRange;
        public Duration ArrivalDuration, DepartureDuration;
        public DynamicEntityProto.ID CargoShipProtoId;
        public EntityLayoutParams LayoutParams;
        public string[] Layout;
    }

    /// <summary>One module slot of a depot, at an offset from the depot's origin.</summary>
    public class CargoDepotModuleSlot
    {
        public readonly RelTile2i Offset;
        public CargoDepotModuleSlot(RelTile2i offset) { Offset = offset; }

        public Tile3i GetModulePosition(CargoDepot depot, CargoDepotModuleProto module)
        {
            var origin = depot.Transform.Position;
            return new Tile3i(origin.X + Offset.X, origin.Y + Offset.Y, origin.Z);
        }
    }

    public class CargoDepotProtoBuilder
    {
        private readonly ProtosDb m_db;
        public CargoDepotProtoBuilder(ProtosDb db) { m_db = db; }

        public State Start(string name, CargoDepotProto.ID id) => new State(m_db, new CargoDepotProto(id, name));

        public class State : ProtoBuilderState<State, CargoDepotProto>
        {
            public State(ProtosDb db, CargoDepotProto proto) : base(db, proto) { }

            /// <summary>Slots of slotWidth x slotLength tiles, side by side from the origin along Y.</summary>
            public State SetSlots(RelTile2i origin, int slotWidth, int slotLength, int slotsCount)
            {
                var slots = new Lyst<CargoDepotModuleSlot>();
                for (int i = 0; i < slotsCount; i++)
                    slots.Add(new CargoDepotModuleSlot(new RelTile2i(origin.X, origin.Y + i * slotWidth)));
                m_proto.ModuleSlots = slots.ToImmutableArray();
                m_proto.ModuleSlotSize = new RelTile2i(slotWidth, slotLength);
                return this;
            }

            public State SetInterfaceRange(RelTile1f range) { m_proto.InterfaceRange = range; return this; }

            public State SetArrivalDepartDurations(Duration arrival, Duration departure)
            {
                m_proto.ArrivalDuration = arrival;
                m_proto.DepartureDuration = departure;
                return this;
            }

            public State SetCargoShipProtoId(DynamicEntityProto.ID shipId) { m_proto.CargoShipProtoId = shipId; return this; }

            public State SetLayout(EntityLayoutParams layoutParams, params string[] layout)
            {
                m_proto.LayoutParams = layoutParams;
                m_proto.Layout = layout;
                return this;
            }
        }
    }

    public class CargoDepot : ILayoutEntity
    {
        public CargoDepot(CargoDepotProto prototype, Tile3i position)
        {
            Prototype = prototype;
            Transform = new TileTransform(position);
        }

        public CargoDepotProto Prototype { get; }
        public TileTransform Transform { get; }
        public Option<ContractProto> ContractAssigned { get; set; }
    }
}

namespace Mafi.Core.Buildings.Cargo.Modules
{
    public class CargoDepotModuleProto : Proto
    {
        public new class ID : Proto.ID { public ID(string value) : base(value) { } }
        public CargoDepotModuleProto(ID id, string name) : base(id, name) { }

        public string[] Layout;
        public int Capacity;
        public int QuantityPerExchange;
        public Duration ExchangeDuration;
        public ProductType ProductType;
        public Electricity PowerConsumedByCrane;
        public string CranePrefabPath;
        public Percent CraneHeight;
        public bool HasPumpCrane;
    }

    public class CargoDepotModuleProtoBuilder
    {
        private readonly ProtosDb m_db;
        public CargoDepotModuleProtoBuilder(ProtosDb db) { m_db = db; }

        public State Start(string name, CargoDepotModuleProto.ID id) => new State(m_db, new CargoDepotModuleProto(id, name));

        public class State : ProtoBuilderState<State, CargoDepotModuleProto>
        {
            public State(ProtosDb db, CargoDepotModuleProto proto) : base(db, proto) { }

            public State SetLayout(params string[] layout) { m_proto.Layout = layout; return this; }
            public State SetCapacity(int capacity) { m_proto.Capacity = capacity; return this; }

            public State SetExchangeParams(int quantityPerExchange, Duration exchangeDuration)
            {
                m_proto.QuantityPerExchange = quantityPerExchange;
                m_proto.ExchangeDuration = exchangeDuration;
                return this;
            }

            public State SetProductType(ProductType productType) { m_proto.ProductType = productType; return this; }
            public State SetPowerConsumedByCrane(Electricity power) { m_proto.PowerConsumedByCrane = power; return this; }

            public State SetCraneGraphics(string prefabPath, Percent height)
            {
                m_proto.CranePrefabPath = prefabPath;
                m_proto.CraneHeight = height;
                return this;
            }

            public State SetPumpCraneGraphics(string prefabPath)
            {
                m_proto.CranePrefabPath = prefabPath;
                m_proto.HasPumpCrane = true;
                return this;
            }
        }
    }

    /// <summary>Offers the module slots of the depots it knows where a module can be built.</summary>
    public class CargoDepotModulesSlotBasedValidator
    {
        private readonly Lyst<CargoDepot> m_depots = new Lyst<CargoDepot>();

        public CargoDepotModulesSlotBasedValidator(params CargoDepot[] depots) { m_depots.AddRange(depots); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImmutableArray<LayoutEntitySlot> GetAvailableSlots(CargoDepotModuleProto proto)
        {
            var slots = new Lyst<LayoutEntitySlot>();
            foreach (var depot in m_depots)
                foreach (var slot in depot.Prototype.ModuleSlots)
                    slots.Add(new LayoutEntitySlot(slot.GetModulePosition(depot, proto), default(RelTile3i), false));
            return slots.ToImmutableArray();
        }
    }
}

namespace Mafi.Core.Buildings.Cargo.Ships
{
    public class CargoShipProto : DynamicEntityProto
    {
        public CargoShipProto(ID id, string name) : base(id, name) { }

        public int MaxModulesCount;
        public CargoShipModuleProto[] AvailableModules;
    }

    public class CargoShipProtoBuilder
    {
        private readonly ProtosDb m_db;
        public CargoShipProtoBuilder(ProtosDb db) { m_db = db; }

        public State Start(string name, DynamicEntityProto.ID id) => new State(m_db, new CargoShipProto(id, name));

        public class State : ProtoBuilderState<State, CargoShipProto>
        {
            public State(ProtosDb db, CargoShipProto proto) : base(db, proto) { }

            public State SetMaxModulesCount(int count) { m_proto.MaxModulesCount = count; return this; }
            public State SetAvailableModules(params CargoShipModuleProto[] modules) { m_proto.AvailableModules = modules; return this; }
        }
    }

    public class CargoShipModuleProto : Proto
    {
        public CargoShipModuleProto(ID id, string name) : base(id, name) { }

        public ProductType ProductType;
        public int Capacity;
    }

    public class CargoShipModuleProtoBuilder
    {
        private readonly ProtosDb m_db;
        public CargoShipModuleProtoBuilder(ProtosDb db) { m_db = db; }

        public State Start(string name, Proto.ID id) => new State(m_db, new CargoShipModuleProto(id, name));

        public class State : ProtoBuilderState<State, CargoShipModuleProto>
        {
            public State(ProtosDb db, CargoShipModuleProto proto) : base(db, proto) { }

            public State SetProductType(ProductType productType) { m_proto.ProductType = productType; return this; }
            public State SetCapacity(int capacity) { m_proto.Capacity = capacity; return this; }
        }
    }

    public class CargoShipModule
    {
        public CargoShipModule(CargoShipModuleProto prototype) { Prototype = prototype; }
        public CargoShipModuleProto Prototype { get; }
        public int Quantity { get; set; }
    }

    public class ProductBuffer
    {
        public int Quantity { get; set; }
    }

    /// <summary>
    /// A cargo ship. Its state is set by whoever runs the simulation (the example or a test).
    /// </summary>
    public class CargoShipV2
    {
        public enum ShipState { AtSea, Arriving, Docked, Departing }

        public CargoShipV2(CargoShipProto prototype) { Prototype = prototype; }

        public CargoShipProto Prototype { get; }
        public Option<CargoDepot> AssignedDepot { get; set; }
        public ShipState State { get; set; }
        public bool IsDocked => State == ShipState.Docked;
        /// <summary>What remains of the arrival or departure time, while arriving or departing.</summary>
        public Duration TransitTimeLeft { get; set; }
        public Tile3i Position { get; set; }
        public ProductBuffer FuelBuffer { get; } = new ProductBuffer();
        public bool NeedsToDepart { get; set; }
        public bool DepartureRequestedByPlayer { get; set; }
        public Lyst<CargoShipModule> Modules { get; } = new Lyst<CargoShipModule>();
        public IEnumerable<CargoShipModule> NonEmptyModules => Modules.Where(m => m.Quantity > 0);
    }

    public abstract class CargoShipAssignedToDockJobProviderBase
    {
        public enum DockedStatus { KeepDocked, Depart }
    }

    /// <summary>The job of a ship assigned to a depot with a contract.</summary>
    public class CargoShipContractJobProvider : CargoShipAssignedToDockJobProviderBase
    {
        private readonly CargoShipV2 Ship;

        public CargoShipContractJobProvider(CargoShipV2 ship) { Ship = ship; }

        /// <summary>A ship serves a contract when its depot has one assigned.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanBeUsedFor(CargoShipV2 ship) =>
            ship.AssignedDepot.HasValue && ship.AssignedDepot.Value.ContractAssigned.HasValue;

        public bool IsDepartNowAvailable() => IsDepartNowAvailableInternal();
        public DockedStatus HandleDocked() => HandleDockedInternal();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsDepartNowAvailableInternal() => Ship.IsDocked && Ship.FuelBuffer.Quantity > 0;

        /// <summary>Departs once asked to or once the ship's modules are empty.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DockedStatus HandleDockedInternal() =>
            Ship.DepartureRequestedByPlayer || Ship.NeedsToDepart || !Ship.NonEmptyModules.Any() ? DockedStatus.Depart : DockedStatus.KeepDocked;
    }
}

namespace Mafi.Core.World.Contracts
{
    public class ContractProto : Proto
    {
        public ContractProto(ID id, ProductProto productToBuy, ProductProto productToPayWith, int quantityToPayWith)
            : base(id, id.Value)
        {
            ProductToBuy = productToBuy;
            ProductToPayWith = productToPayWith;
            QuantityToPayWith = quantityToPayWith;
        }

        public ProductProto ProductToBuy { get; }
        public ProductProto ProductToPayWith { get; }
        public int QuantityToPayWith { get; }
    }

    public class ContractsManager
    {
        public enum ShipDepartureCheckResult { Ok, NoFuel }

        /// <summary>A ship departs for a contract once it has fuel.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShipDepartureCheckResult CanShipDepartForContract(Mafi.Core.Buildings.Cargo.Ships.CargoShipV2 ship, ContractProto contract) =>
            ship.FuelBuffer.Quantity > 0 ? ShipDepartureCheckResult.Ok : ShipDepartureCheckResult.NoFuel;
    }
}
