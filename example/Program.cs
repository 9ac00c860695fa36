// The example host: does the game's part of loading the mod (the game is not here, stubs/ stands
// in for its API), then drives once each the game methods the mod patches and prints the answers.
using System;
using System.Linq;
using Mafi;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Maths;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.World.Contracts;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.Ships;
using Mafi.Unity.Ships.Modules;
using UnityEngine;
using Ids = CargoFlightMod.Ids;

// The mod's build output (its DLL and translations/) is laid beside this program.
IMod mod = new CargoFlightMod.CargoFlightMod(new ModManifest(AppContext.BaseDirectory));
// Same order the game uses to load a mod: prototypes are registered into this database, then
// dependencies, then EarlyInit and Initialize share one resolver.
var db = new ProtosDb();
db.Add(new ResearchNodeProto(Mafi.Base.Ids.Research.VehicleAndMining, "Vehicles and mining"));
var registrator = new ProtoRegistrator(db);
mod.RegisterPrototypes(registrator);
mod.RegisterDependencies(new DependencyResolverBuilder(), db, false);
var resolver = new DependencyResolver();
mod.EarlyInit(resolver);
mod.Initialize(resolver, false);

Console.WriteLine("\n== Registered protos");
foreach (var proto in db.All)
    Console.WriteLine($"  {proto.GetType().Name} {proto.Id}: {proto.Name}");

Console.WriteLine("\n== Module slots offered (airport at x=0, ordinary depot at x=100)");
// SetSlots(origin (20,0), width 5, length 9, 2 slots) gives slot offsets (20,0) and (20,5). Placed
// at x=100, this depot's slots land at tiles (120, 0, 0) and (120, 5, 0).
var depotProto = registrator.CargoDepotProtoBuilder.Start("Cargo depot", new CargoDepotProto.ID("CargoDepot"))
    .SetSlots(new RelTile2i(20, 0), 5, 9, 2).BuildAndAdd();
var depotModule = registrator.CargoDepotModuleProtoBuilder.Start("Cargo depot unit module", new CargoDepotModuleProto.ID("CargoDepotModuleUnit"))
    .SetProductType(CountableProductProto.ProductType).BuildAndAdd();
var airport = new CargoDepot(db.GetOrThrow<CargoDepotProto>(Ids.Buildings.Airport), new Tile3i(0, 0, 0));
// The validator knows both depots and lists the airport's slots first, then the ordinary depot's,
// so each module's line shows what the airport offers next to the ordinary reference.
var validator = new CargoDepotModulesSlotBasedValidator(airport, new CargoDepot(depotProto, new Tile3i(100, 0, 0)));
// The mod's unit module, then the depot's own unit module, so the two answers can be compared for
// the same product type.
foreach (var module in new[] { db.GetOrThrow<CargoDepotModuleProto>(Ids.Buildings.ModuleUnit), depotModule })
    Console.WriteLine($"  {module.Id}: {string.Join(" ", validator.GetAvailableSlots(module).Select(s => s.Position))}");

Console.WriteLine("\n== Radar dish of the airport's model, 3 frames of 0.5 s");
var model = new GameObject("Airport");
var dish = new GameObject("Radar_1B_Dish");
dish.transform.SetParent(model.transform);
// The dish is a child of the model, found by its name under the entity's object. The model's
// component is bound to the airport entity.
model.AddComponent<StaticEntityMb>().Initialize(airport);
Time.deltaTime = 0.5f;
for (int frame = 1; frame <= 3; frame++)
{
    // Three frames at 0.5 s each cover 1.5 s of turning. The printed angle is the dish's local yaw
    // after each frame.
    dish.SendMessage("Update");
    Console.WriteLine($"  frame {frame}: dish angle {dish.transform.localEulerAngles.y}°");
}

Console.WriteLine("\n== The airplane arrives, docks and departs (airport times: 8 s each)");
var plane = new CargoShipV2(db.GetOrThrow<CargoShipProto>(Ids.Ships.Airplane)) { AssignedDepot = airport, Position = new Tile3i(40, 60, 0) };
var planeMb = new GameObject("Airplane").AddComponent<CargoShipMb>();
planeMb.Ship = plane;
var factory = new CargoShipModuleMbFactory();
// Every module the airplane prototype allows is added with 100 units. This makes the contract
// check at HandleDocked see non-empty modules.
foreach (var moduleProto in plane.Prototype.AvailableModules)
{
    var module = new CargoShipModule(moduleProto) { Quantity = 100 };
    plane.Modules.Add(module);
    var moduleMb = factory.CreateModuleMb(plane, module, planeMb.transform);
    // If AirplaneModulePatch's postfix is in place, it switches these objects off, so this line
    // shows whether it ran.
    Console.WriteLine($"  module {moduleProto.Id} object active: {moduleMb.gameObject.activeSelf}");
}
var shipProto = registrator.CargoShipProtoBuilder.Start("Cargo ship", new DynamicEntityProto.ID("CargoShip")).BuildAndAdd();
// Same module prototype on a non-airplane ship: IsAirplane is false, so this object is expected to
// stay active.
var shipModuleMb = factory.CreateModuleMb(new CargoShipV2(shipProto), new CargoShipModule(plane.Prototype.AvailableModules[0]), null);
Console.WriteLine($"  an ordinary cargo ship's module object active: {shipModuleMb.gameObject.activeSelf}");
// With 8 s airport times, the glide share is 1, 0.5, 0 while arriving and 0, 0.5, 1 while
// departing. The height is therefore raised by 40, 20, 0 and then 0, 20, 40, with a ground shift
// of 240 and 120 behind, and 120 and 240 ahead, on top of what RenderUpdate sets.
foreach (var (state, secondsLeft) in new[] { (CargoShipV2.ShipState.Arriving, 8), (CargoShipV2.ShipState.Arriving, 4), (CargoShipV2.ShipState.Arriving, 0),
             (CargoShipV2.ShipState.Docked, 0), (CargoShipV2.ShipState.Departing, 8), (CargoShipV2.ShipState.Departing, 4), (CargoShipV2.ShipState.Departing, 0) })
{
    plane.State = state;
    plane.TransitTimeLeft = secondsLeft.Seconds();
    // Each step runs RenderUpdate once, with the flight postfix after it when patched.
    planeMb.RenderUpdate();
    Console.WriteLine($"  {state,-9} {secondsLeft} s left: height {planeMb.transform.localPosition.y}, position {planeMb.transform.localPosition}, rotation {planeMb.transform.localEulerAngles}");
}

Console.WriteLine("\n== Contract checks for the docked airplane");
var steel = new CountableProductProto(Mafi.Base.Ids.Products.Steel, "Steel");
var contract = new ContractProto(new Proto.ID("Contract_SteelForVehicleParts"), new CountableProductProto(Mafi.Base.Ids.Products.VehicleParts, "Vehicle parts"), steel, 40);
airport.ContractAssigned = contract;
plane.State = CargoShipV2.ShipState.Docked;
// Fuel above zero makes the departure and fuel checks pass in the unpatched stubs.
plane.FuelBuffer.Quantity = 50;
var job = new CargoShipContractJobProvider(plane);
// Unpatched, the stubs answer True (the airport has a contract), True (docked with fuel),
// KeepDocked (modules hold 100) and Ok. Any other printed value comes from the mod's patches.
Console.WriteLine($"  CanBeUsedFor: {CargoShipContractJobProvider.CanBeUsedFor(plane)}");
Console.WriteLine($"  IsDepartNowAvailable: {job.IsDepartNowAvailable()}");
Console.WriteLine($"  HandleDocked: {job.HandleDocked()}");
Console.WriteLine($"  CanShipDepartForContract: {new ContractsManager().CanShipDepartForContract(plane, contract)}");
