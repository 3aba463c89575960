using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies tint and main texture through a MaterialPropertyBlock, leaving shared materials
/// unchanged; nested holders own their own subtrees.
/// </summary>
public class PropertyBlockHolder : MonoBehaviour
{
    [SerializeField]
    private Color _TintColor = Color.gray;

    [SerializeField]
    private Texture _MainTex;

    /// <summary>
    /// Лист всех рендереров первого уровня, которые есть у элемента и его потомков, исключая рендереры, принадлежащие потомкам дочерних PropertyBlockHolder
    /// </summary>
    protected List<Renderer> Renderers = new List<Renderer>();

    /// <summary>
    /// Лист всех PropertyBlockHolder первого уровня, которые являются потомками
    /// </summary>
    private List<PropertyBlockHolder> ChildHolders = new List<PropertyBlockHolder>();

    private static readonly int TintColorId = Shader.PropertyToID("_TintColor");
    private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

    public Color TintColor
    {
        get { return _TintColor; }
        set
        {
            _TintColor = value;
            OverridePropertyToAllRenderers();
            foreach (var child in ChildHolders)
            {
                // Tint cascades to nested holders; MainTex does not.
                child.TintColor = value;
            }
        }
    }

    public Texture MainTex
    {
        get { return _MainTex; }
        set
        {
            _MainTex = value;
            OverridePropertyToAllRenderers();
        }
    }

    public void AddChild(PropertyBlockHolder item)
    {
        // Null items are ignored.
        if (item != null)
        {
            ChildHolders.Add(item);
        }
    }

    public void RemoveChild(PropertyBlockHolder item)
    {
        ChildHolders.Remove(item);
    }

    protected IEnumerable<PropertyBlockHolder> GetAllChildHolders()
    {
        return ChildHolders;
    }

    /// <summary>
    /// При изменении параметров в инспекторе вызывает обновление списков рендереров и холдеров
    /// </summary>
    private void OnValidate()
    {
        // Rebuilds the lists and reapplies values, also in edit mode on inspector changes.
        UpdateRenderers();
        OverridePropertyToAllRenderers();
    }

    protected void Awake()
    {
        // Rebuilding clears ChildHolders, so AddChild calls made before Awake are dropped.
        OnValidate();

    }

    /// <summary>
    /// Добавить в список рендереров все найденные
    /// </summary>
    protected virtual void UpdateRenderers()
    {
        Renderers.Clear();
        ChildHolders.Clear();

        UpdateRenderers(transform);

        // Nodes without a Renderer add null entries, which are removed here.
        Renderers.RemoveAll(r => r == null);
    }

    /// <summary>
    /// Рекурсивная функция обновления списка Renderers
    /// </summary>
    private void UpdateRenderers(Transform node)
    {
        // A nested holder takes its whole subtree: neither its renderers nor its children are
        // collected here.
        var holder = node == transform ? null : node.GetComponent<PropertyBlockHolder>();
        if (holder)
        {
            ChildHolders.Add(holder);
        }
        else
        {
            Renderers.Add(node.GetComponent<Renderer>());

            for (int i = node.childCount - 1; i >= 0; i--) // инерация с конца позволяет удалять текущий елемент, сохраняя процес обхода
                                                           // , если удаляется елемент, который еще не посещён, то он будет пропущен.
            {
                UpdateRenderers(node.GetChild(i));
            }
        }
    }

    private void OverridePropertyToAllRenderers()
    {
        MaterialPropertyBlock mbp = new MaterialPropertyBlock();
        foreach (var renderer in Renderers)
        {
            // Reads the existing block first so other properties already set on the renderer are
            // kept.
            renderer.GetPropertyBlock(mbp);
            // A null texture keeps whatever texture the block had; the tint is always written.
            if (_MainTex != null)
                mbp.SetTexture(MainTexId, _MainTex);
            mbp.SetColor(TintColorId, _TintColor);

            renderer.SetPropertyBlock(mbp);
        }
    }

    private void OnDestroy()
    {
        if (_MainTex)
        {
            Resources.UnloadAsset(_MainTex);
        }
    }
}
