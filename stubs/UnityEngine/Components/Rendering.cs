// Stand-in for the Unity engine: cameras, renderers, materials, shaders, sprites, textures, lights and
// particle systems. Nothing is drawn: they hold what is set on them; the camera does its projection maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A view into the scene; projects points with its perspective (or orthographic) lens.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// The aspect is always the screen's ratio and cannot be set here, while Unity's aspect can
        /// be set and otherwise follows the camera's pixel rect.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public Shader replacementShader { get; private set; }

        /// <summary>Takes the other camera's settings.</summary>
        public void CopyFrom(Camera other)
        {
            // Only these lens settings are taken here, while Unity's CopyFrom also takes the other
            // camera's remaining settings and moves this camera's transform to match it.
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
        }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in EngineLoop.SceneObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy)
                        continue;
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled)
                        return camera;
                }
                return null;
            }
        }

        private float HalfHeightAt(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (Math.Abs(halfHeight) < 1e-6f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (halfHeight * aspect) * 0.5f, 0.5f + local.y / halfHeight * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>The ray from the near plane through a screen point (in pixels).</summary>
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var viewport = new Vector3(position.x / Screen.width, position.y / Screen.height, nearClipPlane);
            Vector3 origin = ViewportToWorldPoint(viewport);
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            // replacementTag is ignored here, while Unity uses it to choose which subshaders of
            // rendered objects the shader replaces.
            replacementShader = shader;
        }
    }

    public class Shader : Object
    {
        /// <summary>A shader by name; each name gives one shader.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            // Any name gives a shader here, made on first request, while Unity's Shader.Find
            // returns null for a shader it cannot find.
            if (!_shaders.TryGetValue(name, out shader))
            {
                shader = new Shader { objectName = name };
                _shaders[name] = shader;
            }
            return shader;
        }

        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            objectName = source.objectName;
            shader = source.shader;
            color = source.color;
            renderQueue = source.renderQueue;
            _properties = new Dictionary<string, object>(source._properties);
        }

        private Material()
        {
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = 2000;

        public void SetFloat(string name, float value)
        {
            _properties[name] = value;
        }

        public float GetFloat(string name)
        {
            object value;
            return _properties.TryGetValue(name, out value) && value is float ? (float)value : 0f;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private Texture2D()
        {
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest through the material's shader; nothing is drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    /// <summary>Reading material or materials gives this renderer its own copies of the shared ones, as in Unity.</summary>
    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        private bool _instanced;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get
            {
                Instance();
                return _materials.Length > 0 ? _materials[0] : null;
            }
            set
            {
                _materials = value != null ? new[] { value } : new Material[0];
                _instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])_materials.Clone();
            }
            set
            {
                _materials = value != null ? (Material[])value.Clone() : new Material[0];
                _instanced = true;
            }
        }

        private void Instance()
        {
            if (_instanced)
                return;
            _materials = Array.ConvertAll(_materials, m => m != null ? new Material(m) : null);
            _instanced = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class Light : Behaviour
    {
    }

    /// <summary>Particles are not simulated: Play and Stop only switch isPlaying; the settings are kept.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool loop { get; set; } = true;
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
