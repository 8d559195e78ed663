using UnityEngine;

/// <summary>
/// Helpers for showing an asset's model in the creation kit.
/// </summary>
public static class AssetVisualisationTools
{
    /// <summary>
    /// Centres the card preview under the model, level with the bottom of the bounds of the model's
    /// active renderers; with none, it goes to the model's position.
    /// </summary>
    public static void PositionCardPreviewBelowModel(Transform _model, Transform _cardPreview)
    {
        Renderer[] renderers = _model.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            _cardPreview.position = _model.position;
            return;
        }

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        _cardPreview.position = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
    }
}
