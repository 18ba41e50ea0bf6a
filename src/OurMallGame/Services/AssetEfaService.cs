/*
 * Loads, caches and instantiates EFA character assets for a Unity scene, and shares the textures
 * and animation clips decoded from them through reference counts. A file name passes through
 * GetEfa, which returns a cached bundle or creates one with per-kind flags and preloads it. The
 * private SpawnAsset then reuses a pooled prefab or imports a new one through an importer
 * delegate, and may override its textures with a property block filled from GetTexture_New.
 * Despawning reverses this: it parses the main texture's name back into cache keys and releases
 * one reference. Asset, template and animation bundles share one dictionary, while texture bundles
 * have their own. Every bundle creator runs InitForEfa first, and a lazily built FemaleBone
 * skeleton is shared by mesh baking and animation import.
 */
using Amib.Threading;
using System.Collections.Generic;
using OurMallGame.Services;
using EvdaFen;
using EvdaFen.Efa;
using EvdaFen.Imaging;
using EvdaFen.IO;
using EvdaFen.Threading;
using UnityEngine;
using PathologicalGames;
using UnityExtensions;
using System.Linq;
using EvdaFen.Efa.Character;
using System;
using AnimationState = UnityEngine.AnimationState;

namespace OurMallGame.Services
{
    /// <summary>
    /// MonoBehaviour that owns every cache below; OnDestroy tears them down, so cached objects live
    /// only as long as this component.
    /// </summary>
    public class AssetEfaService : MonoBehaviour
    {
        // =================================================================================================================
        // FEMALE
        // =================================================================================================================

        #region Female

        public enum TextureLOD_Resolution
        {
            /// <summary>
            /// Each value equals its pixel edge length, so casting a member to int gives the
            /// resolution directly, and each step halves the previous one (1024, 512 … 16).
            /// </summary>
            R1024 = 1024,
            R512 = 512,
            R256 = 256,
            R128 = 128,
            R64  = 64,
            R32 = 32,
            R16 = 16
        }

        #endregion

        #region Boutique Texture LOD Config

        /// <summary>
        /// These are static and writable, so all instances share them and any code may retune them
        /// at run time. Close-up baked assets default to 512 while the other categories default to
        /// 128.
        /// </summary>
        public static TextureLOD_Resolution BoutiqueBakedAssetFashion = TextureLOD_Resolution.R128;
        public static TextureLOD_Resolution BoutiqueBakedAssetCloseup = TextureLOD_Resolution.R512;
        public static TextureLOD_Resolution BoutiqueBakedAssetFurniture = TextureLOD_Resolution.R128;
        public static TextureLOD_Resolution BoutiqueAvatarEquipmentFashion = TextureLOD_Resolution.R128;
        public static TextureLOD_Resolution BoutiqueAvatarEquipmentFashionIOS = TextureLOD_Resolution.R128;

        #endregion
        #region Preload

        /// <summary>
        /// Non-null only while a PreloadEfa run is in progress; LoadEfaCallback and OnDestroy set
        /// it back to null.
        /// </summary>
        private IWorkItemsGroup _preloadGroup;
        /// <summary>
        /// Backing fields for BodyEfa and HeadEfa; they stay null until the first get.
        /// </summary>
        private EfaBundle _bodyEfa;
        private EfaBundle _headEfa;

        /// <summary>
        /// When this field is empty, the first bake or animation import fills it through
        /// CreateFemaleBone. The checks use Unity's bool conversion, so a destroyed bone is also
        /// rebuilt.
        /// </summary>
        public CharacterComponent FemaleBone;

        // ReSharper disable InconsistentNaming
        private const string BodyEfaFileNameFormat = "Female_body_new.efa";
        /// <summary>
        /// The head name takes the platform as {0}. The body name has no placeholder, so
        /// string.Format returns it unchanged on every platform.
        /// </summary>
        private const string HeadEfaFileNameFormat = "UniversalHead_new.{0}.efa";
        // ReSharper restore InconsistentNaming

        private System.Action<bool> _preloadCB;

        /// <summary>
        /// These names index PoolManager.Pools, so a pool with exactly this name must exist in the
        /// scene when spawning or despawning, or the lookup fails.
        /// </summary>
        public const string AssetSpawnPoolName = "SpawnPool (Asset)";
        public const string AssetBoutiqueSpawnPoolName = "SpawnPool (Asset Boutique)";
        private const string AssetBakedSpawnPoolName = "SpawnPool (Baked)";
        private const string AssetBakedCloseUpSpawnPoolName = "SpawnPool (Baked CloseUp)";

        /// <summary>
        /// The first get creates the bundle and preloads it with no exception callback; every later
        /// get returns that same instance. PreloadEfa queues this getter as a work item, so the
        /// first creation can happen on a thread-pool thread.
        /// </summary>
        public EfaBundle BodyEfa
        {
            get
            {
                if (null == _bodyEfa)
                {
                    BuildPlatform.Platform currentPlatform = BuildPlatform.GetCurrentPlatform(false);
                    // Because the format has no placeholder, the platform argument does not change
                    // the resulting file name.
                    string bodyEfaFileName = string.Format(BodyEfaFileNameFormat, currentPlatform);
                    _bodyEfa = CreateAssetEfa(bodyEfaFileName);
                    _bodyEfa.Preload(null);
                }
                return _bodyEfa;
            }
        }

        /// <summary>
        /// Works the same way as BodyEfa, except that the file name depends on the current
        /// platform.
        /// </summary>
        public EfaBundle HeadEfa
        {
            get
            {
                if (null == _headEfa)
                {
                    BuildPlatform.Platform currentPlatform = BuildPlatform.GetCurrentPlatform(false);
                    // For example, platform ggl gives "UniversalHead_new.ggl.efa".
                    string headEfaFileName = string.Format(HeadEfaFileNameFormat, currentPlatform);
                    _headEfa = CreateAssetEfa(headEfaFileName);
                    _headEfa.Preload(null);
                }
                return _headEfa;
            }
        }

        /// <summary>
        /// AssetEfasCache, TemplateEfasCache and AnimationEfasCache all return _EfasCache. A file
        /// cached through one is therefore found through the others, and it keeps the flags of
        /// whichever creator stored it first. The empty setter discards any assigned value.
        /// </summary>
        private Dictionary<string, EfaBundle> AssetEfasCache
        {
            // temporarily operated on one dictionary to save additional memory consumption
            get { return _EfasCache; }
            set {} 
        }

        private Dictionary<string, EfaBundle> TemplateEfasCache
        {
            // temporarily operated on one dictionary to save additional memory consumption
            get { return _EfasCache; }
            set {} 
        }

        /// <summary>
        /// Texture bundles use a separate dictionary, so the same file name can exist once as an
        /// asset/template/animation bundle and once as a texture bundle, each a distinct instance
        /// with its own flags.
        /// </summary>
        private Dictionary<string, EfaBundle> TextureEfasCache
        {
            get {return _TextureEfasCache;}
            set{} 
        }

        private Dictionary<string, EfaBundle> AnimationEfasCache
        {
            // temporarily operated on one dictionary to save additional memory consumption
            get { return _EfasCache; }
            set {} 
        }
        /// <summary>
        /// Every importer adds its new root component here, and OnDestroy destroys them all.
        /// Nothing in this class removes entries earlier.
        /// </summary>
        private List<EfaRootComponent> _assetPrefabs = new List<EfaRootComponent>();
        /// <summary>
        /// This is the texture cache used by GetTexture_Old. It is keyed by asset id alone, with
        /// one counter per cached array.
        /// </summary>
        private Dictionary<string, ReferenceCounter> _texturesReferenceCounter = new Dictionary<string, ReferenceCounter>();
        private Dictionary<string, Texture2D[]> _textures = new Dictionary<string, Texture2D[]>();

        /// <summary>
        /// The outer key is the requested minTextureRes, so the same texture asked for at 128 and
        /// at 512 is decoded into two arrays with two counters. Entries are always added and
        /// removed in step with _textureQuality.
        /// </summary>
        private Dictionary<int, Dictionary<string, ReferenceCounter>> _textureQualityRefCounter =
            new Dictionary<int, Dictionary<string, ReferenceCounter>>();
        private Dictionary<int, Dictionary<string, Texture2D[]>> _textureQuality =
            new Dictionary<int, Dictionary<string, Texture2D[]>>();

        /// <summary>
        /// Keyed by the clip name from GetAnimationClipNameByPath. ReleaseAnimationClip and
        /// IsReferenceCounted look clips up by their name, so a clip's name has to match this key.
        /// </summary>
        private Dictionary<string, ReferenceCounter> _animationClipsReferenceCounter = new Dictionary<string, ReferenceCounter>();
        public Dictionary<string, AnimationClip> _animationClips = new Dictionary<string, AnimationClip>();

        /// <summary>
        /// Shared storage behind the asset, template and animation cache properties.
        /// </summary>
        private Dictionary<string, EfaBundle> _EfasCache = new Dictionary<string, EfaBundle>();
        private Dictionary<string, EfaBundle> _TextureEfasCache = new Dictionary<string, EfaBundle>();

        /// <summary>
        /// Maps a key to the first value ever stored with it; later calls with a different value
        /// for the same key still get the first one.
        /// </summary>
        private Dictionary<string, string> _templateToTextureMap = new Dictionary<string, string>();

        /// <summary>
        /// Records cb, then builds a suspended, lowest-priority work group. It queues the body and
        /// head getters plus one Preload per file name not already cached, then starts the group.
        /// Bundles are created and added to the shared cache on the calling thread before their
        /// Preload is queued, so GetEfa finds them even while loading is still running.
        /// </summary>
        public void PreloadEfa(
            IEnumerable<string> assetEfaFileNames,
            IEnumerable<string> animationEfaFileNames,
            System.Action<bool> cb,
            System.Action<string> exceptionCallback)
        {
            _preloadCB = cb;


            // Starting suspended keeps every queued item from running until Start, which comes
            // after OnIdle is attached, so the idle event cannot fire before the handler is in
            // place.
            WIGStartInfo wigParams = new WIGStartInfo
            {
                StartSuspended = true,
                WorkItemPriority = WorkItemPriority.Lowest
            };

			// With int.MaxValue as its concurrency, the group adds no limit of its own on how many
			// items run at once.
			_preloadGroup = ThreadService.SmartThreadPool.CreateWorkItemsGroup(int.MaxValue, wigParams);

            _preloadGroup.QueueWorkItem(() => BodyEfa);
            _preloadGroup.QueueWorkItem(() => HeadEfa);

            foreach (string assetEfaFileName in assetEfaFileNames)
            {
                // A name is skipped if it is already cached, whether from an earlier call or
                // earlier in this list. Skipped bundles are not preloaded again.
                if (AssetEfasCache.ContainsKey(assetEfaFileName))
                {
                    continue;
                }

                // assetEfa is declared inside the loop body, so each queued lambda captures its
                // own bundle.
                EfaBundle assetEfa = CreateAssetEfa(assetEfaFileName);
                AssetEfasCache.Add(assetEfaFileName, assetEfa);

                _preloadGroup.QueueWorkItem(() => assetEfa.Preload(exceptionCallback));
            }

            foreach (string animationEfaFileNAme in animationEfaFileNames)
            {
                // The animation cache is the same dictionary as the asset cache, so a name first
                // loaded as an asset is skipped here and keeps the asset creator's flags.
                if (AnimationEfasCache.ContainsKey(animationEfaFileNAme))
                {
                    continue;
                }

                EfaBundle animationEfa = CreateAnimationEfa(animationEfaFileNAme);
                AnimationEfasCache.Add(animationEfaFileNAme, animationEfa);

                _preloadGroup.QueueWorkItem(() => animationEfa.Preload(exceptionCallback));
            }


            // OnIdle fires once the group has no queued or running work left; the handler detaches
            // itself on its first call.
            _preloadGroup.OnIdle += LoadEfaCallback;

            // Start the preloading.

            _preloadGroup.Start();

        }

        /// <summary>
        /// Every creator calls InitForEfa first, so the file manager and shader defaults are set
        /// before any bundle is constructed. Asset bundles load default textures and fobs.
        /// </summary>
        private static EfaBundle CreateAssetEfa(string assetFileName)
        {
            InitForEfa();

            var assetEfa = new EfaBundle(assetFileName);
            assetEfa.DefaultTextures = true;
            assetEfa.CanLoadFobs = true;

            return assetEfa;
        }

        /// <summary>
        /// Template bundles differ from asset bundles only in skipping default textures; SpawnAsset
        /// uses them when textures come from a separate texture file.
        /// </summary>
        private static EfaBundle CreateTemplateEfa(string assetFileName)
        {
            InitForEfa();

            var assetEfa = new EfaBundle(assetFileName);
            assetEfa.DefaultTextures = false;
            assetEfa.CanLoadFobs = true;

            return assetEfa;
        }

        private static EfaBundle CreateTextureEfa(string assetFileName)
        {
            InitForEfa();

            // After both assignments, texture bundles end up with the same flags as
            // CreateAssetEfa: default textures and fobs on.
            var assetEfa = new EfaBundle(assetFileName);
            assetEfa.DefaultTextures = true;
            assetEfa.CanLoadFobs = false;
            assetEfa.CanLoadFobs = true;

            return assetEfa;
        }

        private static EfaBundle CreateAnimationEfa(string animationFileName)
        {
            InitForEfa();

            // Only CanLoadFobs is set here, so DefaultTextures keeps whatever value EfaBundle
            // starts with.
            var animationEfa = new EfaBundle(animationFileName);
            animationEfa.CanLoadFobs = true;

            return animationEfa;
        }

        /// <summary>
        /// Returns false on every platform, so InitForEfa chooses its shaders by platform alone.
        /// </summary>
        public static bool UseETC2
        {
            // always uses RGBA
            get {return false;}
        }
        /// <summary>
        /// Both the manager setup and the shader defaults sit inside the IsInstantiated guard. The
        /// defaults are therefore written only by whichever call first finds the manager not yet
        /// instantiated.
        /// </summary>
        private static void InitForEfa()
        {
            if (!FileRequestManager.IsInstantiated)
            {
                FileRequestManager.Instantiate(StoragePath.Instantiate(ApplicationDetails.CurrentDetails), PlatformFileUtilities.Instantiate());

                if (UseETC2)
                {
                    EfaLoader.DefaultEyeShader = "Elvoria/Surface/Eye";
                    EfaLoader.DefaultEyeLashShader = @"Transparent/Diffuse TwoSided";
                    EfaLoader.DefaultFaceShader = "Diffuse";
                    EfaLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided";
                    EfaLoader.DefaultLowerLimbsShader =  "Diffuse";
                    EfaLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided";
                    EfaLoader.DefaultSkinShader = "Diffuse";
                    EfaLoader.DefaultUpperLimbsShader = "Diffuse";
                }
                else if(BuildPlatform.GetCurrentPlatform(false) == BuildPlatform.Platform.ggl)
                {
                    // On ggl, the eye, eyelash, hair and default shaders use their "Masked"
                    // variants. The face, skin and limb slots match the other branch.
                    EfaLoader.DefaultEyeShader = "Elvoria/Surface/Eye Masked";
                    EfaLoader.DefaultEyeLashShader = @"Transparent/Diffuse TwoSided Masked";
                    EfaLoader.DefaultFaceShader = "Diffuse";
                    EfaLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided Masked";
                    EfaLoader.DefaultLowerLimbsShader =  "Diffuse";
                    EfaLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided Masked";
                    EfaLoader.DefaultSkinShader = "Diffuse";
                    EfaLoader.DefaultUpperLimbsShader = "Diffuse";
                }
                else
                {
                    EfaLoader.DefaultEyeShader = "Elvoria/Surface/Eye";
                    EfaLoader.DefaultEyeLashShader = @"Transparent/Diffuse TwoSided";
                    EfaLoader.DefaultFaceShader = "Diffuse";
                    EfaLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided";
                    EfaLoader.DefaultLowerLimbsShader =  "Diffuse";
                    EfaLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided";
                    EfaLoader.DefaultSkinShader = "Diffuse";
                    EfaLoader.DefaultUpperLimbsShader = "Diffuse";
                }

            }
        }

        /// <summary>
        /// Detaches and clears the group so a later PreloadEfa starts fresh and OnDestroy has
        /// nothing to cancel. It then reports true once and drops the callback. Load errors reach
        /// callers only through the exceptionCallback given to each Preload.
        /// </summary>
        private void LoadEfaCallback(IWorkItemsGroup workgroup)
        {
            _preloadGroup.OnIdle -= LoadEfaCallback;
            _preloadGroup = null;

            if (null != _preloadCB)
            {
                _preloadCB.Invoke(true);
                _preloadCB = null;
            }
        }

        #endregion

        #region Efa Loading/Creation

        /// <summary>
        /// The four getters differ only in cache and creator. Asset, template and animation
        /// requests share one dictionary, so the first kind to request a file name decides its
        /// flags.
        /// </summary>
        public EfaBundle GetAssetEfa(string assetFileName, System.Action<string> exceptionCallback)
        {
            return GetEfa(assetFileName, AssetEfasCache, CreateAssetEfa, exceptionCallback);
        }

        public EfaBundle GetTemplateEfa(string assetFileName, System.Action<string> exceptionCallback)
        {
            return GetEfa(assetFileName, TemplateEfasCache, CreateTemplateEfa, exceptionCallback);
        }

        public EfaBundle GetTextureEfa(string assetFileName, System.Action<string> exceptionCallback)
        {
            return GetEfa(assetFileName, TextureEfasCache, CreateTextureEfa, exceptionCallback);
        }

        public EfaBundle GetAnimationEfa(string animationFileName, System.Action<string> exceptionCallback)
        {
            return GetEfa(animationFileName, AnimationEfasCache, CreateAnimationEfa, exceptionCallback);
        }
        


        /// <summary>
        /// On a cache hit the bundle is returned as is, without another Preload. On a miss a new
        /// bundle is created, stored only under the play-mode condition below, and preloaded.
        /// Without caching, every call builds and preloads a fresh bundle.
        /// </summary>
        private static EfaBundle GetEfa(
            string assetFileName,
            Dictionary<string, EfaBundle> efaBundleCache,
            System.Func<string, EfaBundle> efaBundleCreator,
            System.Action<string> exceptionCallback)
        {
            EfaBundle efaBundle;
            if (!efaBundleCache.TryGetValue(assetFileName, out efaBundle))
            {
                efaBundle = efaBundleCreator(assetFileName);

                // Caching happens only in play mode, with a live GameController whose PreserveEfa
                // is set; the GameController check uses Unity's bool conversion, so a destroyed
                // controller counts as absent.
                if (Application.isPlaying && GameController.Instance && GameController.Instance.PreserveEfa)
                {
                    efaBundleCache.Add(assetFileName, efaBundle);
                }

                efaBundle.Preload(exceptionCallback);
            }

            return efaBundle;
        }
        #endregion

        #region Assets Spawning/Despawning

        /// <summary>
        /// Compresses the texture in one material slot and swaps it in everywhere efacomponent
        /// refers to it. It returns null and changes nothing when the material is null, lacks the
        /// property, holds no texture, or compression returns null. The cast throws if the slot
        /// holds a texture that is not a Texture2D.
        /// </summary>
        public Texture2D RecompressTextures(string Property, Material mat, EfaRootComponent efacomponent)
        {
            Texture2D newTex = null;

            if (mat != null && mat.HasProperty(Property))
            {
                Texture2D oldTex = (Texture2D) mat.GetTexture(Property);
                if (oldTex != null)
                {                   
                    newTex = TextureEncoder.Compress(oldTex, TextureEncoder.CompFormat.Default);
                    
                    if (newTex != null)
                    {
                        mat.SetTexture(Property, newTex);
                        for (int i = 0; i < efacomponent.Textures.Count; i++)
                        {
                            // Every matching entry is replaced, so the component's texture list
                            // never points at the old texture after it is destroyed below.
                            if (efacomponent.Textures[i] == oldTex)
                            {
                                efacomponent.Textures[i] = newTex;
                            }
                        }

                        // Destroyed only after the material and texture list point to newTex, so
                        // nothing left here refers to the freed texture.
                        DestroyImmediate(oldTex);
                    }
                }
            }
            return newTex;
        }

        /// <summary>
        /// Template and texture names are both the body file path, so SpawnAsset takes the
        /// non-override path and applies textureMipLevel and minTextureRes to the body bundle
        /// before any import.
        /// </summary>
        public EfaRootComponent SpawnBody(
            System.Action<string> exceptionCallback,
            bool CompressTexture = false,
            int textureMipLevel = 0,
            int minTextureRes = 0,
            string poolName = AssetSpawnPoolName)
        {

            SpawnPool spawnPool = PoolManager.Pools[poolName];
            
            EfaRootComponent efacomponent = SpawnAsset(
                spawnPool, BodyEfa.FilePath, BodyEfa.FilePath, ImportAsset, null, exceptionCallback, 
                textureMipLevel,
                minTextureRes);
            // AddLocators fails if the body skeleton lacks the hand and forearm bones or already
            // holds locators with the same names.
            AddLocators(bodyComponent: efacomponent);

            // Per-renderer material instances are made first, so the recompression below changes
            // only this spawned body and not shared materials.
            CreateMaterialInstances(efacomponent);

            if (CompressTexture)
            {
                // Only _MainTex is recompressed on the body, and the result also becomes the
                // component's MaterialBaseTexture.
                foreach (MaterialComponent matComponent in efacomponent.MaterialComponents)
                {
                    Material mat = matComponent.Material;
                    Texture2D newTex = null;

                    newTex = RecompressTextures("_MainTex", mat, efacomponent);
                    if (newTex != null)
                    {
                        matComponent.MaterialBaseTexture = newTex;
                    }
                }
            }

            return efacomponent;
        }

        /// <summary>
        /// Unity's Renderer.material returns a copy private to that renderer, made from the shared
        /// material on first access. Storing it on each MaterialComponent keeps later edits local
        /// to this instance.
        /// </summary>
        private static void CreateMaterialInstances(EfaRootComponent efaComponent)
        {
            MaterialComponent[] materialComponents = efaComponent.MaterialComponents;
            foreach (MaterialComponent materialComponent in materialComponents)
            {
                var renderer = materialComponent.GetComponent<Renderer>();
                Material material = renderer.material;
                materialComponent.Material = material;
            }
        }

        /// <summary>
        /// The head is imported with ImportModifiableEfaAsset, which leaves textures readable, and
        /// with mip level and minimum resolution 0. CompressTexture also recompresses _PupilTex and
        /// _Alpha, whose results are not stored on the MaterialComponent.
        /// </summary>
        public EfaRootComponent SpawnHead(System.Action<string> exceptionCallback, bool CompressTexture = false)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
            EfaRootComponent efacomponent = SpawnAsset(
                spawnPool, HeadEfa.FilePath, HeadEfa.FilePath, ImportModifiableEfaAsset, null, exceptionCallback, 0, 0); 

            CreateMaterialInstances(efacomponent);

            if (CompressTexture)
            {
                foreach (MaterialComponent matComponent in efacomponent.MaterialComponents)
                {
                    Material mat = matComponent.Material;
                    Texture2D newTex = null;

                    newTex = RecompressTextures("_MainTex", mat, efacomponent);
                    if (newTex != null)
                    {
                        matComponent.MaterialBaseTexture = newTex;
                    }

                    RecompressTextures("_PupilTex", mat, efacomponent);
                    RecompressTextures("_Alpha", mat, efacomponent);
                }
            }

            // A child named "tougue" is hidden if one exists; heads without it are returned
            // unchanged.
            GameObject tongue = efacomponent.gameObject.FindChild("tougue");
            if (tongue != null)
            {
                tongue.SetActive(false);
            }
            return efacomponent;
        }

        /// <summary>
        /// Looks up the named pool and forwards to the private SpawnAsset with ImportAsset.
        /// Different template and texture names trigger the texture-override path.
        /// </summary>
        public EfaRootComponent SpawnAsset(
            string templateEfaFileName,
            string textureEfaFileName,
            System.Action<string> exceptionCallback,
            int textureMipLevel = 0,
            int minTextureRes = 0,
            string SpawnPoolName = AssetSpawnPoolName)
        {
            SpawnPool spawnPool = PoolManager.Pools[SpawnPoolName];
            return SpawnAsset(
                spawnPool, templateEfaFileName, textureEfaFileName, ImportAsset, null, exceptionCallback, textureMipLevel, minTextureRes);
        }

        /// <summary>
        /// Same as SpawnAsset except that the pool defaults to the boutique pool.
        /// </summary>
        public EfaRootComponent SpawnAssetBoutique(
            string templateEfaFileName,
            string textureEfaFileName,
            System.Action<string> exceptionCallback,
            int textureMipLevel = 0,
            int minTextureRes = 0,
            string SpawnPoolName = AssetBoutiqueSpawnPoolName)
        {
            SpawnPool spawnPool = PoolManager.Pools[SpawnPoolName];
            return SpawnAsset(
                spawnPool, templateEfaFileName, textureEfaFileName, ImportAsset, null, exceptionCallback, textureMipLevel, minTextureRes);
        }

        public EfaRootComponent GetAssetEFAComponent(string templateEfaFileName)
        {
          SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
          return null;
        }

        /// <summary>
        /// Forwards to ImportAsset_Old.
        /// </summary>
        private EfaRootComponent ImportAsset(EfaBundle assetEfa, string animation = null)
        {
	        return ImportAsset_Old(assetEfa, animation);
        }

	    /// <summary>
	    /// The mip level and minimum resolution are read from the bundle, which SpawnAsset sets
	    /// just before this call only on its non-override path. Textures are made non-readable, the
	    /// GameObject is named after the asset id, alpha cutoff is set to 0.95, and the component
	    /// is recorded for OnDestroy.
	    /// </summary>
	    private EfaRootComponent ImportAsset_Old(EfaBundle assetEfa, string animation = null)
        {
            var assetImporter = new EfaAssetImporter();
            var importOptions = new EfaAssetImporter.ImportOptions();
            importOptions.MakeNonReadable = true;
            importOptions.TextureMipLevel = assetEfa.MinMipLevel;
            importOptions.MinTextureRes = assetEfa.MinTextureRes;
            assetImporter.Import(assetEfa, importOptions);

            assetImporter.EfaGameObject.name = assetEfa.AssetId;

            EfaRootComponent assetComponent = assetImporter.EfaComponent;
            SetCutoff(assetComponent, 0.95f);
            assetComponent.CleanUpOnDestroy = true;

            _assetPrefabs.Add(assetComponent);

            return assetComponent;
        }

		/// <summary>
		/// Imports the asset onto the shared FemaleBone skeleton with every animation layer kept
		/// separate and legacy animation, then adds the importer's first clip set to the bundle.
		/// </summary>
		private EfaRootComponent ImportAsset_New(EfaBundle assetEfa, string dummy = null)
		{
			Debug.Log("Import Asset new");
			var assetImporter = new EfaAssetImporter();
			var femaleBone = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();
			{
				var importOptions = new EfaAssetImporter.ImportOptions();
				importOptions.MakeNonReadable = true;
				// The FemaleBone transform and its body and head components are passed to the
				// importer as the animation root and character parts.
				importOptions.AnimationRoot = femaleBone.transform;
				importOptions.BodyComponent = femaleBone.Body;
				importOptions.HeadComponent = femaleBone.Head;
				importOptions.CombineLayers = false;
				importOptions.AnimationLayers = EvdaFen.Efa.Character.AnimLayers.All;
				importOptions.MecanimAnimation = false;
				importOptions.WithUnknownLayer = true;
				assetImporter.Import(assetEfa, importOptions);

				assetImporter.EfaGameObject.name = assetEfa.AssetId;
				if (null != assetImporter.AnimationClips)
				{
					Debug.LogError("NumClips:" + assetImporter.AnimationClips.Count);
				}
				assetEfa.AnimationClips.Add(assetImporter.AnimationClips[0]);
				{
					EfaRootComponent assetComponent = assetImporter.EfaComponent;
					SetCutoff(assetComponent, 0.95f);
					assetComponent.CleanUpOnDestroy = true;

					_assetPrefabs.Add(assetComponent);

					return assetComponent;
				}
			}
		}

        /// <summary>
        /// Leaves textures readable and passes no mip or resolution options, so the importer's
        /// defaults apply. SpawnHead uses this path and may re-encode those textures afterwards.
        /// </summary>
        private EfaRootComponent ImportModifiableEfaAsset(EfaBundle assetEfa, string dummy = null)
        {
            var assetImporter = new EfaAssetImporter();
            var importOptions = new EfaAssetImporter.ImportOptions();
            importOptions.MakeNonReadable = false;
            assetImporter.Import(assetEfa, importOptions);

            assetImporter.EfaGameObject.name = assetEfa.AssetId;

            EfaRootComponent assetComponent = assetImporter.EfaComponent;
            SetCutoff(assetComponent, 0.95f);
            assetComponent.CleanUpOnDestroy = true;

            _assetPrefabs.Add(assetComponent);

            return assetComponent;
        }

        /// <summary>
        /// Sets the cutoff only on materials that expose _AlphaTestRef; other materials are left
        /// untouched. Every importer here passes 0.95.
        /// </summary>
        private void SetCutoff(EfaRootComponent assetComponent, float cutoff)
        {
            foreach (Material material in assetComponent.Materials)
            {
                if (material.HasProperty("_AlphaTestRef"))
                {
                    material.SetFloat("_AlphaTestRef", cutoff);
                }
            }
        }

        /// <summary>
        /// Both public despawn methods resolve a pool by name and hand it to the private
        /// DespawnAsset.
        /// </summary>
        public void DespawnAsset(EfaRootComponent assetComponent)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
            DespawnAsset(spawnPool, assetComponent);
        }

        public void DespawnAssetBoutique(EfaRootComponent assetComponent)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetBoutiqueSpawnPoolName];
            DespawnAsset(spawnPool, assetComponent);
        }

        /// <summary>
        /// Clears only the general asset pool; the boutique and baked pools are left as they are.
        /// </summary>
        public void ClearSpawnPool()
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
            spawnPool.Clear();
        }

        /// <summary>
        /// Baked spawns use their own pool and ImportBakedAsset, which poses the FemaleBone with
        /// animation before baking the mesh.
        /// </summary>
        public EfaRootComponent SpawnBakedAsset(
            string templateEfaFileName,
            string textureEfaFileName,
	        string animation = null,
            System.Action<string> exceptionCallback = null,
            int textureMipLevel = 0,
            int minTextureRes = 0)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetBakedSpawnPoolName];
			return SpawnAsset(spawnPool, templateEfaFileName, textureEfaFileName, ImportBakedAsset, animation, exceptionCallback, textureMipLevel, minTextureRes);
        }

        /// <summary>
        /// Identical to SpawnBakedAsset except that it uses the close-up baked pool.
        /// </summary>
        public EfaRootComponent SpawnBakedAssetCloseUp(
            string templateEfaFileName,
            string textureEfaFileName,
	        string animation = null,
            System.Action<string> exceptionCallback = null,
            int textureMipLevel = 0,
            int minTextureRes = 0)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetBakedCloseUpSpawnPoolName];
			return SpawnAsset(spawnPool, templateEfaFileName, textureEfaFileName, ImportBakedAsset, animation, exceptionCallback, textureMipLevel, minTextureRes);
        }

        /// <summary>
        /// Each despawn variant must be paired with the spawn variant that used the same pool.
        /// </summary>
        public void DespawnBakedAsset(EfaRootComponent assetComponent)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetBakedSpawnPoolName];
            DespawnAsset(spawnPool, assetComponent);
        }

        public void DespawnBakedAssetCloseUp(EfaRootComponent assetComponent)
        {
            SpawnPool spawnPool = PoolManager.Pools[AssetBakedCloseUpSpawnPoolName];
            DespawnAsset(spawnPool, assetComponent);
        }

		/// <summary>
		/// Imports with default options, then bakes the mesh in the pose set by animation. It also
		/// names the object, sets the cutoff and records the component, as the other importers do.
		/// </summary>
		private EfaRootComponent ImportBakedAsset(EfaBundle assetEfa, string animation)
        {
            var assetImporter = new EfaAssetImporter();
            assetImporter.Import(assetEfa);

            assetImporter.EfaGameObject.name = assetEfa.AssetId;

            EfaRootComponent assetComponent = BakeMesh(assetImporter.EfaComponent, animation);
			SetCutoff(assetComponent, 0.95f);
			assetComponent.CleanUpOnDestroy = true;

            _assetPrefabs.Add(assetComponent);

            return assetComponent;
        }
        /// <summary>
        /// Poses the shared FemaleBone at time 0 of animation, attaches the asset with its shoe
        /// heights, bakes, then detaches it and zeroes the shoe parameters. Restoring them leaves
        /// the bone neutral for the next bake. A null or empty animation selects the stand-pose
        /// resource path.
        /// </summary>
        private EfaRootComponent BakeMesh(EfaRootComponent assetComponent, string animation)
        {
	        var femaleBone = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();
	        if (string.IsNullOrEmpty(animation))
	        {
		        animation = "Animations/Female_Standpose/Animations/Female_Standpose_All";
	        }
	        var anim = femaleBone.GetComponent<Animation>();
	        var animState = anim[animation];
	        // If the Animation component has no state with this name, the clip is loaded from
	        // Resources under the same path and registered under that path. If both fail, baking
	        // goes ahead in whatever pose the bone already holds.
	        if (!animState)
	        {
		        var ac = Resources.Load<AnimationClip>(animation);
		        if (ac)
		        {
			        anim.AddClip(ac, animation);
			        animState = anim[animation];
		        }
	        }
	        if (animState)
	        {
		        // The state is enabled at full weight only for the Sample call, then disabled
		        // again so the Animation component does not keep playing it.
		        animState.enabled = true;
            animState.time = 0f;
            animState.weight = 1f;
		        anim.Sample();
		        animState.enabled = false;
            }

            // Heel height and shoe height come from the asset itself, and ValidateHeel runs after
            // they are set and again after they are reset.
            femaleBone.Apply(assetComponent);
            femaleBone.SetShoesParameters(assetComponent.HeelHeight, assetComponent.ShoeHeight);
            femaleBone.ValidateHeel();

            assetComponent.BakeMesh();
	        femaleBone.Unapply(assetComponent);
	        femaleBone.SetShoesParameters(0.0f, 0.0f);
			femaleBone.ValidateHeel();
			return assetComponent;
        }

		/// <summary>
		/// Passed as the bone's LoggerInterface; it writes a fixed line and does not include the
		/// message.
		/// </summary>
		private void Logger(string message)
		{
			Debug.Log("component logging");
		}
		/// <summary>
		/// Builds the shared skeleton under this service with an identity local transform. Its
		/// CharacterComponent is linked to its Animation component and disabled. Body and head are
		/// imported with mesh, morph, texture and animation ignored. Reading BodyEfa and HeadEfa
		/// here creates and preloads those bundles if needed.
		/// </summary>
		private CharacterComponent CreateFemaleBone()
        {
            var femaleBone = new GameObject("FemaleBone", typeof(CharacterComponent), typeof(Animation));
            femaleBone.transform.parent = transform;
            femaleBone.transform.localPosition = Vector3.zero;
            femaleBone.transform.localRotation = Quaternion.identity;
	        femaleBone.transform.localScale = Vector3.one;

	        var characterComponent = femaleBone.GetComponent<CharacterComponent>();
	        var animationComponent = femaleBone.GetComponent<Animation>();
	        characterComponent.Animation = animationComponent;
			characterComponent.LoggerInterface = Logger;
	        // A disabled Behaviour gets no Update calls, so the bone changes only through explicit
	        // calls such as Apply, Unapply and Sample.
	        characterComponent.enabled = false;

			var options = new EfaAssetImporter.ImportOptions();
            options.IgnoreMesh = true;
            options.IgnoreMorph = true;
            options.IgnoreTexture = true;
            options.IgnoreAnimation = true;

            var importer = new EfaAssetImporter();
            importer.Import(BodyEfa, options);

            EfaRootComponent bodyComponent = characterComponent.Body = importer.EfaComponent;
            // The bone's body gets the same locators as spawned bodies, so attachment names
            // resolve on both.
            AddLocators(bodyComponent);

            var headImporter = new EfaAssetImporter();
            headImporter.Import(HeadEfa, options);
            EfaRootComponent headComponent = characterComponent.Head = headImporter.EfaComponent;

            // The body is turned 180 degrees about Y relative to the bone root.
            bodyComponent.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            bodyComponent.gameObject.SetActive(true);
            headComponent.gameObject.SetActive(true);

            return characterComponent;
        }

        /// <summary>
        /// Right hand: Money, CleanStick, Hanger, Box, ShoesBox. Left hand: Magazine, CosmeticBox.
        /// Left forearm: Bag, Basket. The Bones indexer throws if a listed bone name is missing,
        /// and Bones.Add throws on a repeated locator name, so each body component can receive
        /// locators only once.
        /// </summary>
        private void AddLocators(EfaRootComponent bodyComponent)
        {
            // ReSharper disable InconsistentNaming
            Dictionary<string, Transform> Bones = bodyComponent.Bones;
            // ReSharper restore InconsistentNaming

            AddLocator(bodyComponent, "Money", Bones["Bip01 R Hand"]);
            AddLocator(bodyComponent, "CleanStick", Bones["Bip01 R Hand"]);
            AddLocator(bodyComponent, "Hanger", Bones["Bip01 R Hand"]);
            AddLocator(bodyComponent, "Box", Bones["Bip01 R Hand"]);
            AddLocator(bodyComponent, "ShoesBox", Bones["Bip01 R Hand"]);
            AddLocator(bodyComponent, "Magazine", Bones["Bip01 L Hand"]);
            AddLocator(bodyComponent, "Bag", Bones["Bip01 L Forearm"]);
            AddLocator(bodyComponent, "Basket", Bones["Bip01 L Forearm"]);
            AddLocator(bodyComponent, "CosmeticBox", Bones["Bip01 L Hand"]);
		}

        /// <summary>
        /// Creates an empty object at the bone's origin with identity rotation and unit scale, so
        /// it follows the bone exactly. It is registered in Bones under its own name, so name
        /// lookups find it like any bone.
        /// </summary>
        private void AddLocator(
            EfaRootComponent bodyComponent,
            string locatorName,
            Transform locatorParent)
        {
            var locator = new GameObject(locatorName);
            Transform locatorTransform = locator.transform;
            locatorTransform.parent = locatorParent;
            locatorTransform.localPosition = Vector3.zero;
            locatorTransform.localRotation = Quaternion.identity;
            locatorTransform.localScale = Vector3.one;
            bodyComponent.Bones.Add(locatorName, locatorTransform);
        }

        /// <summary>
        /// Returns the value stored for the key, storing the second argument the first time a key
        /// is seen. For example, ("A.efa", "B.efa") first gives "B.efa", and a later ("A.efa",
        /// "C.efa") still gives "B.efa".
        /// </summary>
        private string GetHackTemplateFromTexture(string templateEfaFileName, string textureEfaFileName)
        {
            string newTemplateEfaFileName;
            if (!_templateToTextureMap.TryGetValue(templateEfaFileName, out newTemplateEfaFileName))
            {
                newTemplateEfaFileName = _templateToTextureMap[templateEfaFileName] = textureEfaFileName;
            }
            return newTemplateEfaFileName;
        }

	    /// <summary>
	    /// Core spawn. When the two names differ, the texture file also serves as the template: it
	    /// is loaded as a template bundle, and its decoded textures are applied through a
	    /// MaterialPropertyBlockSetter. Otherwise the file is loaded as an asset bundle with its
	    /// textures baked in. A prefab already pooled under the asset id is spawned from the pool
	    /// instead of imported.
	    /// </summary>
	    private EfaRootComponent SpawnAsset(
			SpawnPool spawnPool,
			string templateEfaFileName,
			string textureEfaFileName,
			System.Func<EfaBundle, string, EfaRootComponent> AssetCreator,
			string animation = null,
			System.Action<string> exceptionCallback = null,
            int textureMipLevel = 0,
            int minTextureRes = 0)
        {
            bool overrideTexture = (templateEfaFileName != textureEfaFileName);

            EfaRootComponent assetComponent = null;
            Transform asset = null;
            if (overrideTexture)
            {
                // SpawnAsset passes the texture name as both key and value, so the map stores each
                // name against itself and this returns textureEfaFileName. For example, "T.efa"
                // with "X.efa" continues with "X.efa" as the template.
                templateEfaFileName = GetHackTemplateFromTexture(textureEfaFileName, textureEfaFileName);
            }
            else
            {
                templateEfaFileName = textureEfaFileName;
            }

            string templateAssetId = EfaBundle.GetAssetIdFromPath(templateEfaFileName);

            // The asset id is the key for the pool's prefab pools, and a hit skips loading and
            // importing entirely.
            bool isAssetCreated = spawnPool.prefabPools.ContainsKey(templateAssetId);

            if(!isAssetCreated)
            {
                EfaBundle templateEfa;
                if(overrideTexture)
                {
                    templateEfa = GetTemplateEfa(templateEfaFileName, exceptionCallback);
                }
                else
                {
                    templateEfa = GetAssetEfa(templateEfaFileName, exceptionCallback);
                    // Need to do this before importing
                    templateEfa.MinMipLevel = textureMipLevel;
                    templateEfa.MinTextureRes = minTextureRes;
                }

                // A missing bundle or one with no fob loaders yields null before anything is
                // imported or parented.
                if (templateEfa == null || templateEfa.FobLoaders.Count == 0)
                {
                    return null;
                }

                asset = AssetCreator.Invoke(templateEfa, animation).transform;
                asset.name = templateEfa.AssetId;
                // Only freshly imported objects are parented under the GameController with an
                // identity local transform; instances spawned from the pool keep their existing
                // transform.
                asset.parent = GameController.Instance.transform;
                asset.localPosition = Vector3.zero;
                asset.localRotation = Quaternion.identity;
                asset.localScale = Vector3.one;
            }
            else
            {
                asset = spawnPool.Spawn(templateAssetId);
            }

            assetComponent = asset.GetComponent<EfaRootComponent>();

            if (overrideTexture)
            {
                // Each successful call retains the texture array once, and DespawnAsset releases
                // it once. An empty or null result returns the component without any overrides.
                Texture2D[] texture2D = GetTexture(textureEfaFileName, exceptionCallback, textureMipLevel, minTextureRes);
                if (texture2D == null || texture2D.Length == 0)
                {
                    return assetComponent;
                }

                // An existing setter is reused as is; a new one is filled once with all of the
                // component's mesh and skinned mesh renderers.
                MaterialPropertyBlockSetter materialProperties = asset.GetComponent<MaterialPropertyBlockSetter>();
                if (!materialProperties)
                {
                    materialProperties = asset.gameObject.AddComponent<MaterialPropertyBlockSetter>();
                    materialProperties.Renderers.Clear();
                    materialProperties.Renderers.AddRange(assetComponent.MeshRenderers);
                    materialProperties.Renderers.AddRange(assetComponent.SkinnedMeshRenderers);
                }

                // Overrides are rebuilt on every spawn: index 0 goes to _MainTex and index 1, if
                // present, to _Alpha. Further textures are not applied. The block is updated
                // before Apply pushes it to the renderers.
                materialProperties.TextureOverrides.Clear();
                materialProperties.TextureOverrides.Add(new MaterialPropertyBlockSetter.TextureProperty {Name = "_MainTex", Value = texture2D[0]});
                if (texture2D.Length > 1)
                {
                    materialProperties.TextureOverrides.Add(new MaterialPropertyBlockSetter.TextureProperty {Name = "_Alpha", Value = texture2D[1]});
                }

                materialProperties.UpdateMaterialPropertyBlock();
                materialProperties.Apply();
            }

            return assetComponent;
        }

        private void DespawnAsset(SpawnPool spawnPool, EfaRootComponent assetComponent)
        {
			// Reads the main override before the list is cleared, and releases it only after the
			// property block has been rebuilt without it. Clearing first keeps the renderers from
			// holding a texture the counter may destroy. Main and alpha share one counter, so a
			// single release balances the single retain made at spawn.
			var materialProps = assetComponent.GetComponent<MaterialPropertyBlockSetter>();
            if (materialProps)
            {
				materialProps.Reset();
	            Texture newTexture = materialProps.TextureOverrides[0].Value;
				materialProps.TextureOverrides.Clear();
				materialProps.UpdateMaterialPropertyBlock();
				ReleaseTexture(newTexture);
			}
            Destroy(assetComponent.gameObject);
        }

        /// <summary>
        /// useOld is a local false, so every call goes to GetTexture_New.
        /// </summary>
        public Texture2D[] GetTexture(
            string textureEfaFileName,
            System.Action<string> exceptionCallback,
            int textureMipLevel = 0,
            int minTextureRes = 0
            )
        {
            bool useOld = false;

            if (useOld)
            {
                return GetTexture_Old(textureEfaFileName, exceptionCallback, textureMipLevel, minTextureRes);
            }
            else
            {
                return GetTexture_New(textureEfaFileName, exceptionCallback, textureMipLevel, minTextureRes);
            }
        }

        /// <summary>
        /// Caches by asset id only, so a later request with another mip level or resolution returns
        /// the first decoded array. Only the first decoder in DecompressedTextures is used. A miss
        /// decodes all of its textures and registers a counter holding one retain, released through
        /// OnTextureAllReleased.
        /// </summary>
        public Texture2D[] GetTexture_Old(
            string textureEfaFileName,
            System.Action<string> exceptionCallback,
            int textureMipLevel = 0,
            int minTextureRes = 0
            )
        {
            Debug.Log("AssetEFA GetTexture:"+ textureMipLevel);
            string textureName = EfaBundle.GetAssetIdFromPath(textureEfaFileName);

            Texture2D[] texture2D;
            if (_textures.TryGetValue(textureName, out texture2D))
            {
                _texturesReferenceCounter[textureName].Retain();
                return texture2D;
            }

            EfaBundle textureEfa = GetTextureEfa(textureEfaFileName, exceptionCallback);

            if (textureEfa == null || textureEfa.DecompressedTextures.Count == 0)
            {
                return null;
            }
            TextureDecoder textureDecoder = textureEfa.DecompressedTextures.First().Value;

            texture2D = new Texture2D[textureDecoder.TextureCount];

			for (int i = 0; i < texture2D.Length; i++)
            {
                uint firstMipmap = 0;
                // textureMipLevel must be non-negative, because the uint cast turns -1 into
                // 4294967295.
                firstMipmap =  (uint)textureMipLevel;
                texture2D[i] = textureDecoder.CreateTexture(false, true, i, firstMipmap, minTextureRes);          
            }
	        _textures.Add(textureName, texture2D);

            var referenceCounter = new ReferenceCounter(textureName);
	        referenceCounter.Retain();
	        referenceCounter.OnAllReleased += OnTextureAllReleased;

	        _texturesReferenceCounter.Add(textureName, referenceCounter);
            return texture2D;
        }

        /// <summary>
        /// Looks up the array by requested resolution and then by asset id; the mip level is not
        /// part of the key. On a miss it decodes every texture from the first decoder, names them
        /// so ReleaseTexture_New can rebuild both keys, and registers a counter holding one retain
        /// for this caller.
        /// </summary>
        public Texture2D[] GetTexture_New(
            string textureEfaFileName,
            System.Action<string> exceptionCallback,
            int textureMipLevel = 0,
            int minTextureRes = 0)
        {
            string textureName = EfaBundle.GetAssetIdFromPath(textureEfaFileName);

            Texture2D[] texture2D;
            if (_textureQuality.ContainsKey(minTextureRes) && _textureQuality[minTextureRes].TryGetValue(textureName, out texture2D))
            {
                // The counter dictionaries are filled and emptied together with _textureQuality,
                // so a hit there always has a matching counter.
                _textureQualityRefCounter[minTextureRes][textureName].Retain();
                return texture2D;
            }

            EfaBundle textureEfa = GetTextureEfa(textureEfaFileName, exceptionCallback);

            if (textureEfa == null || textureEfa.DecompressedTextures.Count == 0)
            {
                return null;
            }

            TextureDecoder textureDecoder = textureEfa.DecompressedTextures.First().Value;

            texture2D = new Texture2D[textureDecoder.TextureCount];

            for (int i = 0; i < texture2D.Length; i++)
            {               
                uint firstMipmap = 0;
                firstMipmap =  (uint)textureMipLevel;
                texture2D[i] = textureDecoder.CreateTexture(false, true, i, firstMipmap, minTextureRes);

                // we are going to split resolutions into different Texture2D
                switch (i)
                {
                    // For example, id "CC1_TOP" at 128 produces "CC1_TOP_Main:128" and
                    // "CC1_TOP_Alpha:128". ReleaseTexture_New recovers "CC1_TOP" from the text
                    // before the last underscore and 128 from the text after the colon.
                    case 0:
                        texture2D[i].name = textureName + "_Main:" + minTextureRes;
                        break;
                    case 1:
                        texture2D[i].name = textureName + "_Alpha:" + minTextureRes;
                        break;
                    default:
                        texture2D[i].name = textureName;
                        break;
                }
            }

            if(!_textureQuality.ContainsKey(minTextureRes))
            {
                _textureQuality[minTextureRes] = new Dictionary<string, Texture2D[]>();
            }
				
	        _textureQuality[minTextureRes].Add(textureName, texture2D);

            var referenceCounter = new ReferenceCounter(textureName);
            referenceCounter.Retain();

            var texRes = minTextureRes;
            // Runs when the last reference is released: it drops the counter, destroys every
            // texture in the array and removes the array. refId and textureName hold the same
            // string because the counter was created with textureName.
            referenceCounter.OnAllReleased += (ReferenceCounter RefCount) =>
            {
                var refId = RefCount.Identifier;
                _textureQualityRefCounter[texRes].Remove(refId);

                foreach (Texture2D obsoleteTex in _textureQuality[texRes][refId])
                {
                    // DestroyImmediate frees each texture at once instead of at the end of the
                    // frame.
                    DestroyImmediate(obsoleteTex);
	            }

	            _textureQuality[texRes].Remove(textureName);
			};

            if(!_textureQualityRefCounter.ContainsKey(minTextureRes))
            {
                _textureQualityRefCounter[minTextureRes] = new Dictionary<string, ReferenceCounter>();
            }

            _textureQualityRefCounter[minTextureRes].Add(textureName, referenceCounter);
            return texture2D;
        }

        /// <summary>
        /// Forwards to OnTextureAllReleased_Old; GetTexture_Old is the method that subscribes it.
        /// </summary>
        private void OnTextureAllReleased(ReferenceCounter referenceCounter)
        {
            OnTextureAllReleased_Old(referenceCounter);
        }
        /// <summary>
        /// Removes the counter, destroys every texture in the cached array and drops the array from
        /// the old cache.
        /// </summary>
        private void OnTextureAllReleased_Old(ReferenceCounter referenceCounter)
        {
            string textureName = referenceCounter.Identifier;
            _texturesReferenceCounter.Remove(textureName);

            foreach (Texture2D texture2D in _textures[textureName])
            {
                DestroyImmediate(texture2D);
            }

            _textures.Remove(textureName);
        }

        private void OnTextureAllReleased_New(ReferenceCounter referenceCounter)
        {
            string textureName = referenceCounter.Identifier;
            _texturesReferenceCounter.Remove(textureName);

            foreach (Texture2D texture2D in _textures[textureName])
            {
                DestroyImmediate(texture2D);
            }

            _textures.Remove(textureName);
        }

	    /// <summary>
	    /// Null or destroyed textures are ignored through Unity's bool conversion, and useOld is a
	    /// local false, so release goes to ReleaseTexture_New.
	    /// </summary>
	    public void ReleaseTexture(Texture texture)
	    {
		    if (!texture)
		    {
			    return;
		    }

		    bool useOld = false;

		    if (useOld)
		    {
			    ReleaseTexture_Old(texture);
		    }
		    else
		    {
			    ReleaseTexture_New(texture);
		    }
	    }

	    /// <summary>
	    /// Releases one reference if a counter exists under the texture's exact name; otherwise
	    /// nothing happens.
	    /// </summary>
	    public void ReleaseTexture_Old(Texture texture)
        {
            if (!texture)
            {
                return;
            }

            string textureName = texture.name;
            ReferenceCounter referenceCounter;
            if (_texturesReferenceCounter.TryGetValue(textureName, out referenceCounter))
            {
                referenceCounter.Release();
            }
        }

        public void ReleaseTexture_New(Texture texture)
        {
			if (!texture)
			{
				return;
			}

            // texture name: CC102_000_TOP_023_v01_Main:1024
            string textureName = texture.name;

            // get everything to the left, because this is the actual instance id
            int nameLastIndex = textureName.LastIndexOf('_');
            // The id is everything before the last underscore, so names must contain one: without
            // it LastIndexOf returns -1 and Substring throws.
            string textureId = textureName.Substring(0, nameLastIndex);

            int ResIndex = textureName.LastIndexOf(':');

            // Without a colon, the texture width becomes the resolution key. If the text after the
            // colon does not parse, TryParse sets the key to 0, so "X_Main:abc" looks under
            // resolution 0.
            int resolution = texture.width;

            if(ResIndex != -1)
            {
                int.TryParse(textureName.Substring(ResIndex + 1), out resolution);
            }

            ReferenceCounter referenceCounter;
            // The indexer throws if no texture was ever created at this resolution; a known
            // resolution with an unknown id only logs.
            if (_textureQualityRefCounter[resolution].TryGetValue(textureId, out referenceCounter))
            {
                referenceCounter.Release();
            }
            else
            {
                Debug.Log("Unable to find the ref counter!!:" + textureId);
            }
        }

        /// <summary>
        /// First checks the old cache by full name. It then parses the name the same way as
        /// ReleaseTexture_New, but guards each step, so a missing underscore or colon, an
        /// unparsable resolution or an unknown resolution gives false instead of throwing.
        /// </summary>
        public bool IsReferenceCounted(Texture texture)
        {
            if (null == texture)
            {
                return false;
            }
            if (_texturesReferenceCounter.ContainsKey(texture.name))
            {
                return true;
            }
            string textureName = texture.name;
            int nameLastIndex = textureName.LastIndexOf('_');
            int resIndex = textureName.LastIndexOf(':');
            int resolution;
            Dictionary<string, ReferenceCounter> counters;
            return nameLastIndex != -1 && resIndex != -1
                && int.TryParse(textureName.Substring(resIndex + 1), out resolution)
                && _textureQualityRefCounter.TryGetValue(resolution, out counters)
                && counters.ContainsKey(textureName.Substring(0, nameLastIndex));
        }

        /// <summary>
        /// Imports the asset with animation skipped, then imports clips separately: once against
        /// FemaleBone and, when efacomp is given, again against AnimationRoot. The first clip set
        /// from each pass is added to the bundle. AnimationRoot must be non-null whenever efacomp
        /// is.
        /// </summary>
        public void ImportAnimation(EfaBundle assetEfa,
                                    EfaRootComponent efacomp = null,
                                    Transform AnimationRoot = null)
        {
            var assetImporter = new EfaAssetImporter();
            var femaleBone = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();
            
            var importOptions = new EfaAssetImporter.ImportOptions();
            importOptions.MakeNonReadable = true;

            if (efacomp != null)
            {
                importOptions.AnimationRoot = AnimationRoot.transform;
            }
            else
            {
                importOptions.AnimationRoot = femaleBone.transform;
            }
            
            importOptions.BodyComponent = femaleBone.Body;
            importOptions.HeadComponent = femaleBone.Head;
            importOptions.EfaComponent = efacomp;
            importOptions.CombineLayers = false;
            importOptions.AnimationLayers = EvdaFen.Efa.Character.AnimLayers.All;
            importOptions.MecanimAnimation = false;
            importOptions.WithUnknownLayer = true;
            importOptions.IgnoreAnimation = true;
            // The first Import runs with IgnoreAnimation set; the flag is cleared afterwards so
            // the following ImportAnimationClips calls produce clips.
            assetImporter.Import(assetEfa, importOptions);
            importOptions.IgnoreAnimation = false;

            importOptions.AnimationRoot = femaleBone.transform;
            // The importer's clip list is cleared before each pass, so index 0 always comes from
            // the pass just run.
            assetImporter.AnimationClips.Clear();
            assetImporter.ImportAnimationClips(importOptions);
            if (null != assetImporter.AnimationClips && assetImporter.AnimationClips.Count > 0)
            {
                assetEfa.AnimationClips.Add(assetImporter.AnimationClips[0]);
            }
            
            if (efacomp != null)
            {
                importOptions.AnimationRoot = AnimationRoot.transform;
                assetImporter.AnimationClips.Clear();
                assetImporter.ImportAnimationClips(importOptions);
                
                if (null != assetImporter.AnimationClips && assetImporter.AnimationClips.Count > 0)
                {
                    assetEfa.AnimationClips.Add(assetImporter.AnimationClips[0]);
                }
            }
        }

        /// <summary>
        /// The cache key combines the file's asset id and the layer mask. A hit adds one retain; a
        /// miss imports only animation onto FemaleBone and registers a counter holding one retain
        /// for this caller. A missing bundle or one without animations returns null with nothing
        /// cached.
        /// </summary>
        public AnimationClip GetAnimationClip(
            string animationFileName,
            EvdaFen.Efa.Character.AnimLayers animationLayers,
            bool mecanimAnimation = false,
            System.Action<string> exceptionCallback = null)
        {
            string animationClipNamey = GetAnimationClipNameByPath(animationFileName, animationLayers);
            AnimationClip animationClip;
            if (_animationClips.TryGetValue(animationClipNamey, out animationClip))
            {
                _animationClipsReferenceCounter[animationClipNamey].Retain();
                return animationClip;
            }

            EfaBundle animationEfa = GetAnimationEfa(animationFileName, exceptionCallback);

            if (animationEfa == null || !animationEfa.HasAnimations)
            {
                return null;
            }

            var assetImporter = new EfaAssetImporter();
            
            CharacterComponent femaleBone = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();

            var importOptions = new EfaAssetImporter.ImportOptions();
            importOptions.IgnoreAsset = true;
            importOptions.IgnoreTexture = true;
            // Clips are built against the shared FemaleBone skeleton and its body and head, using
            // only the requested layers, kept separate.
            importOptions.AnimationRoot = femaleBone.transform;
            importOptions.BodyComponent = femaleBone.Body;
            importOptions.HeadComponent = femaleBone.Head;
            importOptions.CombineLayers = false;
            importOptions.AnimationLayers = animationLayers;
            importOptions.MecanimAnimation = mecanimAnimation;

            var x = new System.Diagnostics.Stopwatch();
            x.Reset();
            x.Start();
            assetImporter.Import(animationEfa, importOptions);
            x.Stop();

            // InvalidOperationException is logged, and every clip the importer produced is
            // destroyed before execution continues.
            try
            {
                // With no clip sets produced, null is returned and nothing is cached or retained.
                if (null == assetImporter.AnimationClips || assetImporter.AnimationClips.Count == 0)
                {
                    return null;
                }

                // The clip is taken from the first clip set, keyed by the exact layer mask
                // requested.
                assetImporter.AnimationClips[0].TryGetValue(animationLayers, out animationClip);
            }
            catch (InvalidOperationException e)
            {
                UnityEngine.Debug.LogException(e);

                var clips = assetImporter.AnimationClips;
                if (clips != null)
                {
                    foreach (var clipDictionary in clips)
                    {
                        foreach (var clip in clipDictionary.Values)
                        {
                            if (clip != null)
                            {
                                Destroy(clip);
                            }
                        }
                    }
                }
            }

            _animationClips.Add(animationClipNamey, animationClip);

            var animationClipReferenceCounter = new ReferenceCounter(animationClipNamey);
            animationClipReferenceCounter.Retain();
            animationClipReferenceCounter.OnAllReleased += OnAnimationClipAllReleased;

            _animationClipsReferenceCounter.Add(animationClipNamey, animationClipReferenceCounter);
            return animationClip;
        }

        /// <summary>
        /// Called on last release: drops the counter, destroys the clip immediately and removes it
        /// from the cache.
        /// </summary>
        private void OnAnimationClipAllReleased(ReferenceCounter referenceCounter)
        {
            string animationClipNamey = referenceCounter.Identifier;
            _animationClipsReferenceCounter.Remove(animationClipNamey);

            DestroyImmediate(_animationClips[animationClipNamey]);
            _animationClips.Remove(animationClipNamey);
        }

        /// <summary>
        /// Null or destroyed clips and names with no counter are ignored; otherwise one reference
        /// is released.
        /// </summary>
        public void ReleaseAnimationClip(AnimationClip animationClip)
        {
            if (!animationClip)
            {
                return;
            }

            string clipAnimationName = animationClip.name;
            ReferenceCounter referenceCounter;
            if (_animationClipsReferenceCounter.TryGetValue(clipAnimationName, out referenceCounter))
            {
                referenceCounter.Release();
            }
        }

        public bool IsReferenceCounted(AnimationClip animationClip)
        {
            return (null != animationClip) && _animationClipsReferenceCounter.ContainsKey(animationClip.name);
        }

        // ReSharper disable UnusedMember.Global
        // ReSharper disable UnusedMethodReturnValue.Global

        public static string GetAnimationPath(int animationAssetId)
        {
            // For example, id 42 gives "3DPackages/Animation/animation.42.efa".
            return string.Format("3DPackages/Animation/animation.{0}.efa", animationAssetId);
        }

        /// <summary>
        /// The clip name comes from the asset id of the path plus the layer mask, which is the same
        /// key GetAnimationClip uses.
        /// </summary>
        public static string GetAnimationClipNameByPath(
            string animationPath,
            EvdaFen.Efa.Character.AnimLayers animLayers)
        {
            string animationAssetName = EfaBundle.GetAssetIdFromPath(animationPath);
            return EfaAssetImporter.AnimationClipBuilder.GetAnimationClipName(animationAssetName, animLayers);
        }

        /// <summary>
        /// Walks the set bits of the mask from the lowest upward and returns one single-layer clip
        /// name per bit, skipping empty names. Mask 0b101 yields the names for bit 1 then bit 4,
        /// and a mask of 0 gives an empty array. Only the low 16 bits are walked because the copy
        /// is a ushort.
        /// </summary>
        public static string[] GetAnimationClipNamesByPath(
            string animationPath,
            EvdaFen.Efa.Character.AnimLayers animLayers)
        {
            string animationAssetName = EfaBundle.GetAssetIdFromPath(animationPath);
            List<string> animationClipNames = new List<string>();

            ushort animationLayers = (ushort)animLayers;
            int bitStep = 1;
            // The shifted copy only decides when to stop; each test masks the original value with
            // bitStep, so the loop ends after the highest set bit.
            while (animationLayers > 0)
            {
                var animationLayer = (EvdaFen.Efa.Character.AnimLayers)(animLayers & (EvdaFen.Efa.Character.AnimLayers)bitStep);
                if ((int) animationLayer > 0)
                {
                    Debug.Log("Layer name:" + animationLayer);
                    string animationClipName = EfaAssetImporter.AnimationClipBuilder.GetAnimationClipName(animationAssetName, animationLayer);
                    if (!string.IsNullOrEmpty(animationClipName))
                    {
                        animationClipNames.Add(animationClipName);
                    }
                }
                animationLayers >>= 1;
                bitStep <<= 1;
            }

            return animationClipNames.ToArray();
        }
        // ReSharper restore UnusedMethodReturnValue.Global
        // ReSharper restore UnusedMember.Global
        #endregion

        private void OnDestroy()
        {
            // The callback is detached before cancelling, so LoadEfaCallback and the preload
            // callback never run after destruction.
            if (_preloadGroup != null)
            {
                _preloadGroup.OnIdle -= LoadEfaCallback;
                _preloadGroup.Cancel();
                _preloadGroup = null;
            }

            if (_bodyEfa != null)
            {
                _bodyEfa = null;
            }

            if (_headEfa != null)
            {
                _headEfa = null;
            }

            // The cache setters ignore assignments, so these lines leave both bundle dictionaries
            // and their entries in place.
            AssetEfasCache = null;
            TemplateEfasCache = null;
            TextureEfasCache = null;
            AnimationEfasCache = null;

            // Every imported prefab recorded by the importers is destroyed; entries Unity already
            // destroyed compare equal to null and are skipped.
            foreach (EfaRootComponent assetPrefab in _assetPrefabs)
            {
                if (null != assetPrefab)
                {
                    Destroy(assetPrefab.gameObject);
                }
            }
            _assetPrefabs = null;

            // Cached textures are destroyed directly with Destroy, which takes effect at the end
            // of the frame, so no OnAllReleased handler runs for them.
            _texturesReferenceCounter = null;
            foreach (Texture2D[] textures2D in _textures.Values)
            {
                foreach (Texture2D texture2D in textures2D)
                {
                    Destroy(texture2D);
                }
            }
            _textures = null;

            // Cached clips are destroyed directly in the same way, without going through their
            // counters.
            _animationClipsReferenceCounter = null;
            foreach (AnimationClip animationClip in _animationClips.Values)
            {
                Destroy(animationClip);
            }
            _animationClips = null;

            // Destroying the bone's GameObject also removes its imported body and head skeletons
            // and their locators.
            if(FemaleBone != null)
            {
                Destroy(FemaleBone.gameObject);
            }

            FemaleBone = null;
        }
    }
}
