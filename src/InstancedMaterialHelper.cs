using UnityEngine;

/// <summary>
/// Gives a renderer its own copies of its shared materials, so they can be changed without
/// touching other renderers. Dispose puts the shared materials back and destroys the copies.
/// </summary>
public class InstancedMaterialHelper
{
    private readonly Renderer _renderer;
    private readonly Material[] _sharedMaterials;
    private Material[] _instancedMaterials;

    public Material[] InstancedMaterials => _instancedMaterials;

    public Material InstancedMaterial => _instancedMaterials is { Length: > 0 } ? _instancedMaterials[0] : null;

    public InstancedMaterialHelper(Renderer renderer)
    {
        _renderer = renderer;
        _sharedMaterials = renderer.sharedMaterials;
        _instancedMaterials = new Material[_sharedMaterials.Length];
        for (var i = 0; i < _sharedMaterials.Length; i++)
        {
            if (_sharedMaterials[i] != null)
            {
                _instancedMaterials[i] = new Material(_sharedMaterials[i]);
            }
        }

        renderer.sharedMaterials = _instancedMaterials;
    }

    public void Dispose()
    {
        if (_instancedMaterials == null)
        {
            return;
        }

        // The renderer may already be destroyed with its object.
        if (_renderer != null)
        {
            _renderer.sharedMaterials = _sharedMaterials;
        }

        foreach (var material in _instancedMaterials)
        {
            if (material != null)
            {
                Object.Destroy(material);
            }
        }

        _instancedMaterials = null;
    }
}
