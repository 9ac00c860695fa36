/*
 * Restricts where the game offers cargo depot module slots, so the three airport modules can only
 * be placed on airports and every other module only on non-airport depots. ApplyPatches looks up
 * the game's internal types, its private depot list and the depot Prototype and Transform
 * properties by reflection, caches them in static fields, and then attaches a Harmony postfix to
 * the slot validator's GetAvailableSlots. Each time the game asks for slots, the postfix reads the
 * validator's depots and sorts them by whether their proto id is the airport id. It then collects
 * module positions from each matching depot's ModuleSlots and replaces the returned array with
 * that list. ApplyPatches must run before the postfix can do anything, because the postfix depends
 * on the cached reflection handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Collections;
using Mafi.Core;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Prototypes;

namespace CargoFlightMod
{
  internal static class AirportModuleValidator
  {
    /// <summary>
    /// Ids are held as strings because the postfix compares them with the ToString of a proto's Id,
    /// not with the Id values themselves.
    /// </summary>
    private static readonly HashSet<string> _airportModuleProtoIds = new HashSet<string>
    {
      Ids.Buildings.ModuleUnit.ToString(), Ids.Buildings.ModuleLoose.ToString(), Ids.Buildings.ModuleFluid.ToString()
    };

    private static readonly string _airportProtoId = Ids.Buildings.Airport.ToString();

    /// <summary>
    /// Reflection handles are filled once by ApplyPatches and read by every postfix call; any that
    /// are not found stay null.
    /// </summary>
    private static Type _validatorType;
    private static Type _cargoDepotType;
    private static Type _cargoDepotModuleProtoType;
    private static Type _layoutEntitySlotType;
    private static Type _tileTransformType;
    private static Type _tile3iType;
    private static Type _relTile3iType;
    private static FieldInfo _depotsField;
    private static PropertyInfo _prototypeProp;
    private static PropertyInfo _transformProp;
    /// <summary>
    /// One counter is shared by the warning, info and error log sites, so their caps of 3 and 10
    /// apply to the combined number of messages.
    /// </summary>
    private static int _loggedCount;
    /// <summary>
    /// The check is "&lt;= 15" on a counter that starts at 0, so up to 16 filter messages are
    /// logged.
    /// </summary>
    private static int _filterLogCount;

    public static void ApplyPatches()
    {
      try
      {
        // If the validator type is missing, the method returns before anything else is resolved,
        // and no patch is applied.
        _validatorType = FindType("Mafi.Core.Buildings.Cargo.Modules.CargoDepotModulesSlotBasedValidator");
        if (_validatorType == null)
        {
          Log.Warning("[CargoFlightMod] AirportModuleValidator: CargoDepotModulesSlotBasedValidator type not found");
          return;
        }

        _cargoDepotType = FindType("Mafi.Core.Buildings.Cargo.CargoDepot");
        _cargoDepotModuleProtoType = FindType("Mafi.Core.Buildings.Cargo.Modules.CargoDepotModuleProto");
        _layoutEntitySlotType = FindType("Mafi.Core.Entities.Static.Layout.LayoutEntitySlot");
        _tileTransformType = FindType("Mafi.Core.Entities.Static.Layout.TileTransform");
        _tile3iType = FindType("Mafi.Core.Maths.Tile3i");
        _relTile3iType = FindType("Mafi.Core.Maths.RelTile3i");

        // Private instance field on the validator; the postfix enumerates it to find every depot.
        _depotsField = _validatorType.GetField("m_depots", BindingFlags.NonPublic | BindingFlags.Instance);

        if (_cargoDepotType != null)
        {
          // If the type reports more than one property with the same name, the last one returned
          // overwrites the earlier ones.
          foreach (var prop in _cargoDepotType.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
          {
            if (prop.Name == "Prototype")
            {
              _prototypeProp = prop;
              Log.Info($"[CargoFlightMod] Found Prototype prop: declaringType={prop.DeclaringType?.Name}, propertyType={prop.PropertyType.Name}");
            }
            if (prop.Name == "Transform")
            {
              _transformProp = prop;
              Log.Info($"[CargoFlightMod] Found Transform prop: declaringType={prop.DeclaringType?.Name}, propertyType={prop.PropertyType.Name}");
            }
          }
        }

        // Takes the first method with this name, whatever its signature or visibility.
        var getSlots = _validatorType
            .GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == "GetAvailableSlots");

        if (getSlots != null)
        {
          var harmony = new Harmony("CargoFlightMod.AirportModuleValidator");
          harmony.Patch(
            getSlots,
            postfix: new HarmonyMethod(AccessTools.Method(typeof(AirportModuleValidator), nameof(GetAvailableSlotsPostfix)))
          );
          Log.Info("[CargoFlightMod] AirportModuleValidator patched GetAvailableSlots");
        }
        else
        {
          Log.Warning("[CargoFlightMod] AirportModuleValidator: GetAvailableSlots method not found");
        }

        Log.Info($"[CargoFlightMod] AirportModuleValidator applied: airportProto={_airportProtoId}, moduleProtos={string.Join(", ", _airportModuleProtoIds)}");
      }
      catch (Exception ex)
      {
        // Any exception stops the setup at that point, so the patch may be missing, while the game
        // keeps running.
        Log.Error("[CargoFlightMod] AirportModuleValidator.ApplyPatches: " + ex);
      }
    }

    /// <summary>
    /// Harmony fills __instance and __result by these names, and fills proto from the patched
    /// method's parameter with the same name; assigning __result replaces what the game receives.
    /// </summary>
    private static void GetAvailableSlotsPostfix(object __instance, object proto, ref object __result)
    {
      try
      {
        // If there is no module proto or no original result, the game's own slots are kept
        // unchanged.
        if (proto == null || __result == null)
          return;

        string protoId = GetProtoId(proto);
        bool isAirportModule = _airportModuleProtoIds.Contains(protoId);

        // Only the depot field and depot type are checked here; if _prototypeProp is null, every
        // depot is skipped below and the result becomes an empty array.
        if (_depotsField == null || _cargoDepotType == null)
        {
          if (_loggedCount < 3)
          {
            _loggedCount++;
            Log.Warning("[CargoFlightMod] AirportModuleValidator: reflection fields not ready");
          }
          return;
        }

        var depots = _depotsField.GetValue(__instance) as System.Collections.IEnumerable;
        if (depots == null)
          return;

        var depotEntries = new List<KeyValuePair<object, bool>>();
        int airportCount = 0;
        int regularCount = 0;

        // Depots that are null or have no readable proto are left out of both counts and offer no
        // slots.
        foreach (var depot in depots)
        {
          if (depot == null)
            continue;

          var depotProto = _prototypeProp?.GetValue(depot) as Proto;
          if (depotProto == null)
            continue;

          // For example, with 2 airports and 3 other depots, airportCount is 2 and regularCount is
          // 3.
          bool isAirport = depotProto.Id.ToString() == _airportProtoId;
          if (isAirport) airportCount++; else regularCount++;

          depotEntries.Add(new KeyValuePair<object, bool>(depot, isAirport));
        }

        if (_loggedCount < 10)
        {
          _loggedCount++;
          Log.Info($"[CargoFlightMod] GetAvailableSlots: module={protoId}, isAirportModule={isAirportModule}, totalDepots={depotEntries.Count}, airports={airportCount}, normalDepots={regularCount}");
        }

        var filteredSlots = new List<object>();

        foreach (var entry in depotEntries)
        {
          var depot = entry.Key;
          bool isAirport = entry.Value;

          // Keeps only one side: an airport module sees only airport depots, and any other module,
          // including one whose id reads "unknown", sees only non-airport depots.
          if (isAirportModule && !isAirport)
            continue;
          if (!isAirportModule && isAirport)
            continue;

          var depotProto = _prototypeProp?.GetValue(depot) as Proto;
          if (depotProto == null)
            continue;

          // The property is looked up on the proto's runtime type, so a proto type without a
          // public ModuleSlots property offers no slots.
          var modSlotsProp = depotProto.GetType().GetProperty("ModuleSlots");
          if (modSlotsProp == null)
            continue;

          var moduleSlots = modSlotsProp.GetValue(depotProto) as System.Collections.IEnumerable;
          if (moduleSlots == null)
            continue;

          foreach (var slot in moduleSlots)
          {
            // The method is resolved again for every slot on every call; a slot type without
            // GetModulePosition is skipped.
            var getPosM = slot.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "GetModulePosition");
            if (getPosM == null)
              continue;

            object absPos = null;
            try
            {
              // The depot and the module proto being placed are passed in; if the call throws or
              // returns null, that slot is dropped silently.
              absPos = getPosM.Invoke(slot, new object[] { depot, proto });
            }
            catch { continue; }

            if (absPos == null)
              continue;

            try
            {
              // Each position is wrapped as a LayoutEntitySlot with a default RelTile3i and false;
              // if construction fails, the slot is dropped.
              var layoutEntitySlot = Activator.CreateInstance(
                _layoutEntitySlotType,
                new object[] { absPos, default(RelTile3i), false }
              );
              filteredSlots.Add(layoutEntitySlot);
            }
            catch { }
          }
        }

        if (_filterLogCount <= 15)
        {
          _filterLogCount++;
          Log.Info($"[CargoFlightMod] AirportModuleValidator: filtered {filteredSlots.Count} slots for {protoId} (airportModule={isAirportModule})");
        }

        // The result is rebuilt as the game's Lyst<LayoutEntitySlot> and converted by reflection
        // to the ImmutableArray that GetAvailableSlots returns. If no ToImmutableArray method is
        // found on the list type, the original __result remains.
        if (_layoutEntitySlotType != null)
        {
          var listType = typeof(Lyst<>).MakeGenericType(_layoutEntitySlotType);
          var list = Activator.CreateInstance(listType);
          foreach (var s in filteredSlots)
          {
            // Add is resolved by reflection because the element type is known only at run time.
            var addM = list.GetType().GetMethod("Add");
            addM.Invoke(list, new object[] { s });
          }

          var toImmutableArr = listType.GetMethod("ToImmutableArray");
          if (toImmutableArr != null)
          {
            __result = toImmutableArr.Invoke(list, null);
          }
        }
      }
      catch (Exception ex)
      {
        // __result is assigned only as the last step, so after any exception the game keeps its
        // original slots.
        if (_loggedCount < 10)
        {
          _loggedCount++;
          Log.Warning("[CargoFlightMod] GetAvailableSlotsPostfix error: " + ex.Message + "\n" + ex.StackTrace);
        }
      }
    }

    /// <summary>
    /// Returns "unknown" when there is no Id property, when the value is null, or when reading it
    /// throws; "unknown" is not in the airport set.
    /// </summary>
    private static string GetProtoId(object proto)
    {
      try
      {
        var idProp = proto.GetType().GetProperty("Id");
        if (idProp != null)
          return idProp.GetValue(proto)?.ToString() ?? "unknown";
      }
      catch { }
      return "unknown";
    }

    /// <summary>
    /// Searches the loaded assemblies in the order the AppDomain returns them and gives the first
    /// match, or null if no assembly has the type.
    /// </summary>
    private static Type FindType(string fullName)
    {
      foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
      {
        var t = asm.GetType(fullName, false);
        if (t != null)
          return t;
      }
      return null;
    }
  }
}
