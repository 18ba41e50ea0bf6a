/*
 * Loads an asset archive into memory. Preload opens the file as a stream and reads it as a zip. It
 * parses the first definition entry into an AssetXMLParser and MaterialCustomizer, every .fob
 * entry into a FobLoader, and, when DefaultTextures is set, image entries into TextureDecoder
 * instances. The option fields such as CanLoadFobs, NeedTextureData and the filter list must be
 * set before Preload, since they are read during that one pass. Any exception raised while reading
 * the zip is caught and reported through the callback with the asset id.
 */
using EvdaFen.Fob;
using EvdaFen.Imaging;
using EvdaFen.IO;
using EvdaFen.IO.Compression;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace EvdaFen.Efa
{
	public class EfaBundle
	{
		public bool CanLoadFobs;
		public bool IsAbsoluteFilePath;
		public bool DefaultTextures;
		public bool NeedTextureData;
		public int MinMipLevel;
		public int MinTextureRes;
		public HashSet<string> TextureDecompressionFilterList;
		public AssetXMLParser AssetDefinition;
		public MaterialCustomizer MaterialCustomizer;
		public List<Fob.FobLoader> FobLoaders;
		public string FilePath { get; private set; }
		public Hashtable FaceShape;
		public string AssetId { get; private set; }
		public bool CompressTextureIfPossible;
		public bool HasAnimations
		{
			get
			{
				if (FobLoaders == null)
				{
					return false;
				}
				// False until at least one parsed fob is an animation.
				return FobLoaders.Any(x => x.isAnimation);
			}
		}
		public Dictionary<string, byte[]> TextureDatas;
		public Dictionary<string, TextureDecoder> DecompressedTextures;
		public int MipLevel;

		public bool Loaded;
		
		public List<Dictionary<Character.AnimLayers, AnimationClip>> AnimationClips;
	
		/// <summary>
		/// Both separator kinds become colons, so "chars/hero.efa" and "chars\hero.efa" both yield
		/// "chars:hero.efa".
		/// </summary>
		public static string GetAssetIdFromPath(string filePath)
		{
			return filePath.Replace('/', ':').Replace('\\', ':');
		}

		public EfaBundle(string efa_path)
		{		
			this.FobLoaders = new List<Fob.FobLoader>();
			this.TextureDatas = new Dictionary<string, byte[]>();
			// Lookups ignore case, so the duplicate check in DecompressTexture treats "Skin" and
			// "skin" as one texture, while TextureDatas keys on the exact entry name.
			this.DecompressedTextures = new Dictionary<string, TextureDecoder>(StringComparer.OrdinalIgnoreCase);
			this.TextureDecompressionFilterList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			this.AnimationClips = new List<Dictionary<Character.AnimLayers, AnimationClip>>();
			
			this.FilePath = efa_path;
			this.CanLoadFobs = true;
		}

		/// <summary> This will open a zip file and will pull out any definition, fob and character description files, and
		/// any embedded images </summary>
		public void Preload(Action<string> exceptionCallback = null)
		{
			// Loaded makes repeated calls no-ops; it is set once the stream has been disposed.
			if (this.Loaded)
			{
				Debug.Log("Already loaded");
				return;
			}

			// Computed before parsing because ParseDefinitionFile copies it into the
			// MaterialCustomizer and the catch handler passes it to the callback.
			this.AssetId = GetAssetIdFromPath(FilePath);

			var fileRequests = new FileRequest();

			using (Stream fileStream = (IsAbsoluteFilePath ? fileRequests.LoadAbsoluteAsStream(FilePath) : fileRequests.LoadAsStream(FilePath)))
			{
				ParseDataInPlace(fileStream, exceptionCallback);
			}

			// Mark as completed
			Loaded = true;

		}

		private void ParseDataInPlace(Stream stream, Action<string> exceptionCallback)
		{
			try
			{
				using (var zfile = ZipFile.Read(FilePath, stream))
				{
					
					// Note:
					// Each .efa file is assumed to contain only one CDF. The function below called ParseDefinitionFile() performs the parsing.
					var definitionfile = zfile.Entries.FirstOrDefault(entry => entry.FileName.HasDefinitionFileExtension());
					if (definitionfile != null)
					{
						// The definition must be parsed before the fobs, since ParseFobs reads
						// SmoothTangents from AssetDefinition.
						ParseDefinitionFile(definitionfile);
					}
					if (CanLoadFobs)
					{
						ParseFobs(zfile);
					}
					if (DefaultTextures)
					{
						DecompressTexture(zfile);
					}
				}
			}
			catch (Exception)
			{
				// The callback receives only the asset id, not the exception; without a callback
				// the failure passes silently.
				if (exceptionCallback != null)
				{
					exceptionCallback(AssetId);
				}
			}
		}

		private void ParseDefinitionFile(IZipEntry definitionFile)
		{
			using (var defstream = definitionFile.OpenReader())
			{
				var parser = new AssetXMLParser();
				parser.Parse(defstream);
				MaterialCustomizer = parser.MaterialCustomizer;
				MaterialCustomizer.AssetId = AssetId;
				AssetDefinition = parser;
			}
		}

		private void ParseFobs(ZipFile zfile)
		{
			// Defaults to false when the archive has no definition entry.
			var smoothTanget = AssetDefinition != null && AssetDefinition.SmoothTangents;
			foreach (var fobfile in zfile.Entries.Where(entry => entry.FileName.EndsWith(".fob", StringComparison.OrdinalIgnoreCase)))
			{
				Fob.FobLoader floader;
				using (var objstream = fobfile.OpenReader())
				{
					floader = new Fob.FobLoader();
					floader.Filename = fobfile.FileName;
					floader.SmoothAnimationTangents = smoothTanget;
					floader.Parse(objstream);
				}
				// If Parse throws, the exception reaches the catch in ParseDataInPlace, and
				// loaders added before it stay in the list.
				FobLoaders.Add(floader);
			}
		}

		private void DecompressTexture(ZipFile zfile)
		{
			// This count includes "_NM" images, so an archive whose only image is a normal map
			// still counts as one image.
			int numImages = zfile.Entries.Count(entry => entry.FileName.HasImageExtension());
			foreach (var entry in zfile.Entries.Where(entry => entry.FileName.HasImageExtension()))
			{
				string actual_path = entry.FileName.GetPathWithoutImageExtension();

				// The suffix check is case-sensitive, so "_nm" files are still decoded.
				if (actual_path.EndsWith("_NM"))
                {
                    continue;
                }

				// Already decompressed
				if (DecompressedTextures.ContainsKey(actual_path))
				{
					continue;
				}

				// With a single image, or a null or empty filter, every image is decoded. With
				// filter {"skin"} and images skin.png and eye.png, only "skin" is decoded.
				bool inFilter = numImages == 1 || TextureDecompressionFilterList == null || TextureDecompressionFilterList.Count == 0 || TextureDecompressionFilterList.Contains(actual_path);
				if (inFilter)
				{
					DecompressTexture(entry, actual_path);
				}
		

			}
		}

		private void DecompressTexture(IZipEntry entry, string textureName)
		{
			// The buffer is sized from UncompressedSize, and Extract writes into a MemoryStream
			// wrapping it.
			byte[] data = new byte[entry.UncompressedSize];
			entry.Extract(new MemoryStream(data));

			if (NeedTextureData)
			{
				// Add throws if two entries share the same full file name.
				TextureDatas.Add(entry.FileName, data);
			}

			using (var datastream = new MemoryStream(data))
			{
				TextureDecoder decoder = EvdaFen.Imaging.TextureDecoder.Create(datastream);
				decoder.Decode(datastream, null);
				DecompressedTextures.Add(textureName, decoder); 
			}
			
		}
	}
}
