// Stand-in for the Unity engine: AssetBundle, reading the stand-in's own JSON bundle format.
//
// The format: {"textures":[{"name","size":[w,h],"fill":"RRGGBB[AA]"}], "materials":[{"name","color","texture"}],
// "meshes":["name"], "sprites":[{"name","texture"}], "prefabs":[node]} where a node is
// {"name","pos":[x,y,z],"rot":[euler x,y,z],"scale":[x,y,z],"tag","mesh","mat":"name" or [names],
// "box":[center x,y,z, size x,y,z],"trigger":true,"children":[node]}; everything but "name" may be left out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<Object> m_assets = new List<Object>();

        /// <summary>
        /// Each call parses the file again and returns a new bundle, even for a path that is
        /// already loaded, whereas Unity logs an error and returns null when a bundle with the same
        /// files is already loaded.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(path)))
                {
                    AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path) };
                    bundle.Read(doc.RootElement);
                    return bundle;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to read header from archive file: " + path + " (" + e.Message + ")");
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (Object asset in m_assets)
            {
                if (asset is T found && string.Equals(asset.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return found;
                }
            }
            return null;
        }

        public string[] GetAllAssetNames()
        {
            // Gives each asset's own name as written in the JSON, whereas Unity gives the
            // lowercase project paths of the bundle's assets.
            return m_assets.ConvertAll(a => a.name).ToArray();
        }

        private void Read(JsonElement root)
        {
            foreach (JsonElement t in Items(root, "textures"))
            {
                JsonElement size = t.GetProperty("size");
                Texture2D tex = new Texture2D(size[0].GetInt32(), size[1].GetInt32()) { name = t.GetProperty("name").GetString() };
                Color32 fill = ParseColour(Text(t, "fill") ?? "FFFFFF");
                Color32[] pixels = new Color32[tex.width * tex.height];
                Array.Fill(pixels, fill);
                tex.SetPixels32(pixels);
                tex.Apply(false, true);
                Add(tex);
            }
            foreach (JsonElement m in Items(root, "meshes"))
            {
                Add(new Mesh { name = m.GetString() });
            }
            foreach (JsonElement m in Items(root, "materials"))
            {
                Material mat = new Material((Shader)null) { name = m.GetProperty("name").GetString() };
                mat.color = ParseColour(Text(m, "color") ?? "FFFFFF");
                string texture = Text(m, "texture");
                if (texture != null)
                {
                    mat.mainTexture = Asset<Texture>(texture);
                }
                Add(mat);
            }
            foreach (JsonElement s in Items(root, "sprites"))
            {
                Texture2D tex = Asset<Texture2D>(s.GetProperty("texture").GetString());
                Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = s.GetProperty("name").GetString();
                Add(sprite);
            }
            foreach (JsonElement p in Items(root, "prefabs"))
            {
                GameObject go = Node(p, null);
                go.m_isAsset = true;
                Add(go);
            }
        }

        private void Add(Object asset)
        {
            m_assets.Add(asset);
        }

        private T Asset<T>(string name) where T : Object
        {
            T asset = LoadAsset<T>(name);
            if (asset == null)
            {
                throw new KeyNotFoundException("bundle asset " + name);
            }
            return asset;
        }

        // Builds one object of a prefab; asset objects never wake.
        private GameObject Node(JsonElement e, Transform parent)
        {
            GameObject go = new GameObject(e.GetProperty("name").GetString(), true, true);
            Transform t = go.transform;
            t.SetParentRaw(parent);
            t.localPosition = Vec(e, "pos", Vector3.zero);
            t.localRotation = Quaternion.Euler(Vec(e, "rot", Vector3.zero));
            t.localScale = Vec(e, "scale", Vector3.one);
            go.tag = Text(e, "tag") ?? go.tag;
            string mesh = Text(e, "mesh");
            if (mesh != null)
            {
                go.AddComponentRaw(typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh = Asset<Mesh>(mesh);
                List<Material> mats = new List<Material>();
                if (e.TryGetProperty("mat", out JsonElement mat))
                {
                    if (mat.ValueKind == JsonValueKind.String)
                    {
                        mats.Add(Asset<Material>(mat.GetString()));
                    }
                    else
                    {
                        foreach (JsonElement m in mat.EnumerateArray())
                        {
                            mats.Add(Asset<Material>(m.GetString()));
                        }
                    }
                }
                ((Renderer)go.AddComponentRaw(typeof(MeshRenderer))).sharedMaterials = mats.ToArray();
            }
            if (e.TryGetProperty("box", out JsonElement box))
            {
                BoxCollider collider = (BoxCollider)go.AddComponentRaw(typeof(BoxCollider));
                collider.center = new Vector3(box[0].GetSingle(), box[1].GetSingle(), box[2].GetSingle());
                collider.size = new Vector3(box[3].GetSingle(), box[4].GetSingle(), box[5].GetSingle());
                collider.isTrigger = e.TryGetProperty("trigger", out JsonElement trigger) && trigger.GetBoolean();
            }
            foreach (JsonElement child in Items(e, "children"))
            {
                Node(child, t);
            }
            return go;
        }

        private static IEnumerable<JsonElement> Items(JsonElement e, string property)
        {
            if (e.TryGetProperty(property, out JsonElement list))
            {
                foreach (JsonElement item in list.EnumerateArray())
                {
                    yield return item;
                }
            }
        }

        private static string Text(JsonElement e, string property)
        {
            return e.TryGetProperty(property, out JsonElement v) ? v.GetString() : null;
        }

        private static Vector3 Vec(JsonElement e, string property, Vector3 fallback)
        {
            if (!e.TryGetProperty(property, out JsonElement v))
            {
                return fallback;
            }
            return new Vector3(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle());
        }

        private static Color32 ParseColour(string hex)
        {
            if (!ColorUtility.TryParseHtmlString("#" + hex, out Color c))
            {
                throw new FormatException("bad colour " + hex);
            }
            return c;
        }
    }
}
