// Stand-in for the Unity engine API: Resources loads assets from a folder on disk (Root), with Unity's async-load timing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AsyncOperation
	{
		public virtual bool isDone => true;
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		readonly Object loaded;
		readonly int frame;
		internal ResourceRequest(Object loaded, int frame) { this.loaded = loaded; this.frame = frame; }
		public override bool isDone => Time.frameCount > frame;
		public Object asset => isDone ? loaded : null;
	}

	public static class Resources
	{
		static string root, defaultRoot;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static string Root
		{
			get { return root ?? (defaultRoot ??= FindDefaultRoot()); }
			set { root = value; }
		}

		static string FindDefaultRoot()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "src", "Assets", "Resources");
					if (Directory.Exists(candidate)) return candidate;
				}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets", "Resources");
		}

		public static T Load<T>(string path) where T : Object { return Find(typeof(T), path) as T; }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Find(typeof(T), path), Time.frameCount); }

		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is null) return;
			assetToUnload.destroyed = true;
			lock (cache)
				foreach (KeyValuePair<string, Object> e in new List<KeyValuePair<string, Object>>(cache))
					if (ReferenceEquals(e.Value, assetToUnload)) cache.Remove(e.Key);
		}

		static Object Find(Type type, string path)
		{
			string key = type.Name + ":" + path;
			lock (cache)
			{
				if (cache.TryGetValue(key, out Object hit) && hit) return hit;
				Object loaded = Read(type, path);
				if (loaded is null) cache.Remove(key);
				else cache[key] = loaded;
				return loaded;
			}
		}

		static Object Read(Type type, string path)
		{
			string file = Path.Combine(Root, path), found;
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return File.Exists(file + ".png") ? Texture2D.FromPng(path, File.ReadAllBytes(file + ".png")) : null;
			if (type == typeof(TextAsset))
			{
				found = File.Exists(file + ".bytes") ? file + ".bytes" : File.Exists(file + ".txt") ? file + ".txt" : File.Exists(file) ? file : null;
				return found == null ? null : new TextAsset { name = path, bytes = File.ReadAllBytes(found) };
			}
			if (type == typeof(Font))
				return File.Exists(file + ".ttf") || File.Exists(file + ".otf") ? new Font { name = path } : null;
			// Any other type loads nothing here, while Unity loads any asset type stored under a
			// Resources folder.
			return null;
		}
	}
}
