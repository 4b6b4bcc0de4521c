/*
 * Fades a set of renderers by alpha. AddRenderer records each material with its original shader.
 * SetAlpha switches materials to the level's alpha shader below 0.97 and back to the original at
 * or above it, and can also hide renderers when they are nearly clear. A coroutine started in
 * Start eases currentAlpha toward targetAlpha once per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransparentObject : MonoBehaviour
{
    public float targetAlpha = 0f;
    public bool disable;

    public bool started;

    List<Renderer> renderers = new List<Renderer>();

    List<MaterialInfo> materials = new List<MaterialInfo>();
    Material _mat;

    public float alphaDamping = 8.0f;
    public float currentAlpha = 1.0f;

    struct MaterialInfo
    {
        public Material Material;
        public Shader DefaultShader;

    }

    public void Init(Renderer rend = null)
    {
        if (rend != null)
        {
            AddRenderer(rend);
        }
        SetAlpha(1);
    }

    public void AddRenderer(Renderer rend)
    {
        renderers.Add(rend);
        var mats = rend.materials;
        for (int r = 0, c = mats.Length; r < c; r++)
        {
            materials.Add(new MaterialInfo { Material = mats[r], DefaultShader = mats[r].shader });
        }
    }

    public void SetAlpha(float alpha)
    {
        currentAlpha = alpha;
        for (int r = 0, cnt = materials.Count; r < cnt; r++)
        {
            _mat = materials[r].Material;
            _mat.shader = alpha < 0.97f ? LevelController.instance.mobileDiffuseAlpha : materials[r].DefaultShader;
            if (alpha < 0.97f) _mat.SetFloat("_Alpha", currentAlpha);
        }

        if (!disable) return;
        // With disable set, renderers turn off at alpha 0.1 or less and back on above it.
        for (int r = 0, cnt = renderers.Count; r < cnt; r++) renderers[r].enabled = alpha > 0.1f;
    }
    private void Start()
    {
        started = true;
        StartCoroutine(CheckVisibility());
    }

    private IEnumerator CheckVisibility()
    {
        while (started)
        {
            if (Mathf.Abs(targetAlpha - currentAlpha) > float.Epsilon)
            {
                // Example: from 1 toward 0 with damping 8 at 60 fps, the step factor is 8/60 ≈
                // 0.133, so alpha becomes 0.867 and the alpha shader takes over.
                SetAlpha(Mathf.Lerp(currentAlpha, targetAlpha, alphaDamping*Time.deltaTime));
            }
            yield return new WaitForEndOfFrame();
        }
    }
}
