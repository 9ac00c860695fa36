/*
 * Mod entry point the game calls. It loads translations, applies the Harmony patches and registers
 * the mod's prototype data. ModTranslation.Initialize is called in the constructor and again in
 * each lifecycle step. It returns at once after the first successful load, so the repeated calls
 * only load anything if earlier loads failed.
 */
using Mafi;
using Mafi.Collections;
using Mafi.Core;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;

namespace CargoFlightMod
{
    public sealed class CargoFlightMod : IMod
    {
        public ModManifest Manifest { get; }
        public ModJsonConfig JsonConfig { get; }
        /// <summary>
        /// False means the mod also changes game state, not only UI.
        /// </summary>
        public bool IsUiOnly => false;
        /// <summary>
        /// The mod exposes no config object.
        /// </summary>
        public Option<IConfig> ModConfig => Option<IConfig>.None;

        public CargoFlightMod(ModManifest manifest)
        {
            Manifest = manifest;
            JsonConfig = new ModJsonConfig(this);
            ModTranslation.Initialize(Manifest.RootDirectoryPath);
        }

        public void EarlyInit(DependencyResolver resolver)
        {
            ModTranslation.Initialize(Manifest.RootDirectoryPath);
            Log.Info("[CargoFlightMod] EarlyInit: translations from " + Manifest.RootDirectoryPath);
        }

        /// <summary>
        /// gameWasLoaded is not used; the same patches are applied for a new game and for a loaded
        /// save.
        /// </summary>
        public void Initialize(DependencyResolver resolver, bool gameWasLoaded)
        {
            ModTranslation.Initialize(Manifest.RootDirectoryPath);
            // These patches are applied on every Initialize call; RadarRotatePatch and the flight
            // and module-visual patches guard themselves with their own flags.
            AirplaneFlightPatch.ApplyPatches();
            AirplaneModulePatch.ApplyPatches();
            RadarRotatePatch.ApplyPatches();
            AirportModuleValidator.ApplyPatches();
            CargoContractDiagnostics.ApplyPatches();
            Log.Info("[CargoFlightMod] Initialize complete: flight + moduleVisual + radarRotate + slotFilter + contractDiagnostics patches applied");
        }

        public void RegisterPrototypes(ProtoRegistrator registrator)
        {
            ModTranslation.Initialize(Manifest.RootDirectoryPath);
            // Registers four data classes: airplane modules, airplanes, airport modules, airports.
            registrator.RegisterData<AirplaneModulesData>();
            registrator.RegisterData<AirplanesData>();
            registrator.RegisterData<AirportModulesData>();
            registrator.RegisterData<AirportsData>();
            Log.Info("[CargoFlightMod] Prototypes registered: 3 invisible ship modules + airplane + 3 airport modules + airport");
        }

        /// <summary>
        /// No dependencies are registered and JSON config migration does nothing.
        /// </summary>
        public void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool wasLoaded) { }
        public void MigrateJsonConfig(Mafi.VersionSlim fromVersion, Dict<string, object> json) { }

        public void Dispose() { }
    }
}
