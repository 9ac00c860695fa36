// Stand-in for the host game's API (the game is not here): protos, their database and builders,
// the mod interfaces, products, research, localization and the base game's ids and costs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Mafi.Collections;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Research;
using Mafi.Localization;

namespace Mafi.Core.Prototypes
{
    public class Proto
    {
        /// <summary>Ids print their string value, which the mod compares.</summary>
        public class ID
        {
            public readonly string Value;
            public ID(string value) { Value = value; }
            public override string ToString() => Value;
        }

        public Proto(ID id, string name) { Id = id; Name = name; }

        public ID Id { get; }
        public string Name { get; }
        public LocStr Description;
        public EntityCostsTpl Costs;
        public string PrefabPath;
        public string CustomIconPath;
        public Proto.ID[] Categories;
        public readonly Lyst<object> Params = new Lyst<object>();

        public void AddParam(object param) => Params.Add(param);
    }

    public class ProtosDb
    {
        private readonly Dict<string, Proto> m_protos = new Dict<string, Proto>();

        public IEnumerable<Proto> All => m_protos.Values;

        public void Add(Proto proto) => m_protos.Add(proto.Id.Value, proto);

        public bool TryGetProto<T>(Proto.ID id, out T proto) where T : Proto
        {
            m_protos.TryGetValue(id.Value, out Proto found);
            proto = found as T;
            return proto != null;
        }

        public T GetOrThrow<T>(Proto.ID id) where T : Proto
        {
            if (TryGetProto(id, out T proto))
                return proto;
            throw new KeyNotFoundException(typeof(T).Name + " '" + id + "' not found");
        }
    }

    /// <summary>Products (by id) with quantities, workers and maintenance.</summary>
    public class EntityCostsTpl
    {
        public readonly Dict<string, int> Products = new Dict<string, int>();
        public int WorkersNeeded;
        public int MaintenanceT1PerMonth;

        public EntityCostsTpl Product(int quantity, ProductProto.ID product)
        {
            Products[product.Value] = quantity;
            return this;
        }

        public EntityCostsTpl Concrete(int quantity) => Product(quantity, new ProductProto.ID("ConcreteSlab"));

        public EntityCostsTpl Workers(int count)
        {
            WorkersNeeded = count;
            return this;
        }

        public EntityCostsTpl MaintenanceT1(int perMonth)
        {
            MaintenanceT1PerMonth = perMonth;
            return this;
        }
    }

    /// <summary>What every proto builder's Start returns: setters that store, then BuildAndAdd.</summary>
    public abstract class ProtoBuilderState<TState, TProto>
        where TState : ProtoBuilderState<TState, TProto> where TProto : Proto
    {
        protected readonly TProto m_proto;
        private readonly ProtosDb m_db;

        protected ProtoBuilderState(ProtosDb db, TProto proto) { m_db = db; m_proto = proto; }

        public TState Description(LocStr description) { m_proto.Description = description; return (TState)this; }
        public TState SetCost(EntityCostsTpl costs, bool hideInUi) { m_proto.Costs = costs; return (TState)this; }
        public TState SetPrefabPath(string path) { m_proto.PrefabPath = path; return (TState)this; }
        public TState SetCustomIconPath(string path) { m_proto.CustomIconPath = path; return (TState)this; }
        public TState SetCategories(params Proto.ID[] categories) { m_proto.Categories = categories; return (TState)this; }

        public TProto BuildAndAdd()
        {
            m_db.Add(m_proto);
            return m_proto;
        }
    }
}

namespace Mafi.Core.Game
{
    public interface IModData
    {
        void RegisterData(ProtoRegistrator registrator);
    }
}

namespace Mafi.Core.Mods
{
    public interface IMod
    {
        ModManifest Manifest { get; }
        void RegisterPrototypes(ProtoRegistrator registrator);
        void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool wasLoaded);
        void EarlyInit(DependencyResolver resolver);
        void Initialize(DependencyResolver resolver, bool gameWasLoaded);
    }

    public interface IConfig { }

    public class ModManifest
    {
        public ModManifest(string rootDirectoryPath) { RootDirectoryPath = rootDirectoryPath; }
        public string RootDirectoryPath { get; }
    }

    public class ModJsonConfig
    {
        public ModJsonConfig(IMod mod) { }
    }

    public class ProtoRegistrator
    {
        public ProtoRegistrator(ProtosDb prototypesDb)
        {
            PrototypesDb = prototypesDb;
            CargoDepotProtoBuilder = new CargoDepotProtoBuilder(prototypesDb);
            CargoDepotModuleProtoBuilder = new CargoDepotModuleProtoBuilder(prototypesDb);
            CargoShipProtoBuilder = new CargoShipProtoBuilder(prototypesDb);
            CargoShipModuleProtoBuilder = new CargoShipModuleProtoBuilder(prototypesDb);
        }

        public ProtosDb PrototypesDb { get; }
        public CargoDepotProtoBuilder CargoDepotProtoBuilder { get; }
        public CargoDepotModuleProtoBuilder CargoDepotModuleProtoBuilder { get; }
        public CargoShipProtoBuilder CargoShipProtoBuilder { get; }
        public CargoShipModuleProtoBuilder CargoShipModuleProtoBuilder { get; }

        public void RegisterData<T>() where T : Mafi.Core.Game.IModData, new() => new T().RegisterData(this);
    }
}

namespace Mafi.Core.Products
{
    public class ProductProto : Proto
    {
        public new class ID : Proto.ID { public ID(string value) : base(value) { } }
        public ProductProto(ID id, string name) : base(id, name) { }
    }

    public sealed class ProductType
    {
        public readonly string Name;
        public ProductType(string name) { Name = name; }
        public override string ToString() => Name;
    }

    public class CountableProductProto : ProductProto
    {
        public static readonly ProductType ProductType = new ProductType("Countable");
        public CountableProductProto(ID id, string name) : base(id, name) { }
    }

    public class LooseProductProto : ProductProto
    {
        public static readonly ProductType ProductType = new ProductType("Loose");
        public LooseProductProto(ID id, string name) : base(id, name) { }
    }

    public class FluidProductProto : ProductProto
    {
        public static readonly ProductType ProductType = new ProductType("Fluid");
        public FluidProductProto(ID id, string name) : base(id, name) { }
    }
}

namespace Mafi.Core.Research
{
    public class ResearchNodeProto : Proto
    {
        public new class ID : Proto.ID { public ID(string value) : base(value) { } }
        public ResearchNodeProto(ID id, string name) : base(id, name) { }

        public readonly Lyst<Proto> ProtosToUnlock = new Lyst<Proto>();

        public void AddProtoToUnlock(Proto proto, bool hideInUi) => ProtosToUnlock.Add(proto);
    }
}

namespace Mafi.Localization
{
    public struct LocStr
    {
        public readonly string Id;
        public readonly string TranslatedString;
        public LocStr(string id, string translatedString) { Id = id; TranslatedString = translatedString; }
        public override string ToString() => TranslatedString;
    }

    public struct LocStrFormatted
    {
        public readonly string Value;
        public LocStrFormatted(string value) { Value = value; }
    }

    public class LangInfo
    {
        public LangInfo(string cultureInfoId) { CultureInfoId = cultureInfoId; }
        public string CultureInfoId { get; }
    }

    public static class LocalizationManager
    {
        public static LangInfo CurrentLangInfo => new LangInfo(CultureInfo.CurrentUICulture.Name);

        public static LocStr CreateAlreadyLocalizedStr(string id, string localizedText) => new LocStr(id, localizedText);

        /// <summary>
        /// In this stub, the English text comes back as given for every language, and the comment
        /// and casing flags are unused; the game's own manager looks the id up in its translations
        /// for the current language.
        /// </summary>
        public static LocStr GetLocalizedString0Arg(string id, string enUs, string comment, bool useUpperCase, bool useAcronyms) =>
            new LocStr(id, enUs);
    }
}

namespace Mafi.Base
{
    public static class Costs
    {
        public static class Build
        {
            public static EntityCostsTpl CP(int quantity) => new EntityCostsTpl().Product(quantity, new ProductProto.ID("ConstructionParts"));
            public static EntityCostsTpl CP2(int quantity) => new EntityCostsTpl().Product(quantity, new ProductProto.ID("ConstructionParts2"));
        }
    }

    public static class Ids
    {
        public static class Products
        {
            public static readonly ProductProto.ID VehicleParts = new ProductProto.ID("VehicleParts");
            public static readonly ProductProto.ID Steel = new ProductProto.ID("Steel");
            public static readonly ProductProto.ID MechanicalParts = new ProductProto.ID("MechanicalParts");
            public static readonly ProductProto.ID Electronics = new ProductProto.ID("Electronics");
        }

        public static class Research
        {
            public static readonly ResearchNodeProto.ID VehicleAndMining = new ResearchNodeProto.ID("VehicleAndMining");
        }

        public static class ToolbarCategories
        {
            public static readonly Proto.ID CargoShips = new Proto.ID("ToolbarCategoryCargoShips");
        }
    }
}
