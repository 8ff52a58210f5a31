/*
 * Tints every child renderer red when the sibling Health reports damage and greys it on death.
 * Colours go through one shared MaterialPropertyBlock, so the materials themselves are not
 * modified. A hit sets the tint, waits flashDuration, then clears the block.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class HitFlash : MonoBehaviour
{
    [Header("Hit")]
    [SerializeField] private Color hitColor = new Color(1f, 0.15f, 0.15f);
    [SerializeField] private float flashDuration = 0.12f;

    [Header("Death")]
    [SerializeField] private Color deathColor = new Color(0.25f, 0.25f, 0.25f);

    private Health health;
    private Renderer[] renderers;
    private MaterialPropertyBlock mpb;
    private Coroutine flashCoroutine;

    private static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorID = Shader.PropertyToID("_Color");

    private void Awake()
    {
        health = GetComponent<Health>();
        // Collected once, so renderers added later are not tinted.
        renderers = GetComponentsInChildren<Renderer>();
        mpb = new MaterialPropertyBlock();
    }

    private void OnEnable()
    {
        health.OnDamaged += OnDamaged;
        health.OnDeath += OnDeath;
    }

    private void OnDisable()
    {
        health.OnDamaged -= OnDamaged;
        health.OnDeath -= OnDeath;
    }

    private void OnDamaged(DamageType type)
    {
        // Restarting on each hit keeps the tint on until flashDuration after the last of several
        // quick hits.
        if (flashCoroutine != null)
            StopCoroutine(flashCoroutine);

        flashCoroutine = StartCoroutine(DoFlash());
    }

    private void OnDeath()
    {
        // Stopping the flash keeps its ClearColor from wiping the death colour.
        if (flashCoroutine != null)
            StopCoroutine(flashCoroutine);

        SetColor(deathColor);
    }

    private IEnumerator DoFlash()
    {
        SetColor(hitColor);
        yield return new WaitForSeconds(flashDuration);
        ClearColor();
    }

    private void SetColor(Color color)
    {
        mpb.SetColor(BaseColorID, color);
        // Both properties are set so the tint shows on shaders that use either _BaseColor or
        // _Color.
        mpb.SetColor(ColorID, color);

        foreach (var r in renderers)
            r.SetPropertyBlock(mpb);
    }

    private void ClearColor()
    {
        // Clearing drops every override in the block, so the renderers return to their material
        // colours.
        mpb.Clear();
        foreach (var r in renderers)
            r.SetPropertyBlock(mpb);
    }
}
