/*
 * Holds a part that hangs off a connector, its first owner, and is either a ghost placeholder or a
 * placed piece. ResolveModel requests a visible model from the pool only when statel mode is on or
 * the statel is placed, and hands the model back otherwise. IsOver and ResolveModel both refresh
 * the material and highlight. Setting IsGhost copies the placed state into the owning Connector,
 * then calls customize, connector resolution and change notification in that order. Removing the
 * last owner resets the statel to a ghost and releases its model.
 */
using System.Collections.Generic;
using UnityEngine;

public class Statel : Model
{
    public ModelKind modelKind;

    public Model model;

    public bool isGhost = true;

    private bool isOver;

    public bool IsGhost
    {
        get
        {
            return isGhost;
        }
        set
        {
            isGhost = value;
            // owners[0] must carry a Connector, so the setter throws if the statel has no owner
            // yet.
            var connector = owners[0].GetComponent<Connector>();
            // The statel is matched by reference against the connector's four slots, and the slot
            // flag gets the inverse of isGhost, so true means placed. If no slot matches, no flag
            // changes but the refresh calls below still run.
            if (connector.statel1 == this)
                connector.isStatel1 = !isGhost;
            else if (connector.statel2 == this)
                connector.isStatel2 = !isGhost;
            else if (connector.statelB1 == this)
                connector.isStatelB1 = !isGhost;
            else if (connector.statelB2 == this)
                connector.isStatelB2 = !isGhost;

            Global.inst.OnCustomize(false);

            ModelsPool.inst.ResolveConnectors();

            Global.inst.OnChanged();
        }
    }

    public bool IsOver
    {
        get
        {
            return isOver;
        }
        set
        {
            isOver = value;
            // UpdateMaterial reads model, so the model must already be resolved before IsOver is
            // set.
            UpdateMaterial();
        }
    }

    public override void Init(ModelKind _kind, int _size)
    {
        owners = new List<GameObject>();
        kind = _kind;
        size = _size;
        name = kind.ToString();
    }

    public override void UpdateMesh()
    {

    }

    private void UpdateMaterial()
    {
        // Ghosts get the ghost material or its hover variant, while placed statels always get the
        // shared metal material; the highlight colour depends on draft mode.
        if (isGhost)
        {
            model.renderers[0].sharedMaterial = isOver ? Global.inst.matGhostStatelOver : Global.inst.matGhostStatel;
        }
        else
        {
            model.renderers[0].sharedMaterial = ModelsPool.inst.metalGloss;
        }
        if (isOver)
        {
            model.GetComponent<HighlightingSystem.Highlighter>().ConstantOn(Global.inst.IsDraftMode ? Color.black : Color.white, 0.1f);
        }
        else
        {
            model.GetComponent<HighlightingSystem.Highlighter>().ConstantOff(0.1f);
        }
    }

    public override void RemoveOwner(GameObject owner)
	{
        owners.Remove(owner);

        if (owners.Count == 0)
        {
            // The fields are written directly rather than through the properties, so neither the
            // connector flags nor the material are refreshed here.
            isGhost = true;
            isOver = false;
            if (model != null)
            {
                model.RemoveOwner(gameObject);
            }
            model = null;
        }
    }

    public virtual void ResolveModel()
    {
        // A ghost is shown only in statel mode, while a placed statel is always shown.
        bool show = Global.inst.IsStatelMode || !isGhost;
        if (!show)
        {
            if (model != null)
            {
                model.RemoveOwner(gameObject);
                model = null;
            }
            return;
        }

        if (model == null)
        {
            // The new model sits at the statel's own pose and is owned by this gameObject; its
            // highlighter is added if missing and switched off at once, so it starts
            // unhighlighted.
            model = ModelsPool.inst.RequestModel(modelKind, size, transform.position, transform.rotation, gameObject);

            if (!model.GetComponent<HighlightingSystem.Highlighter>())
            {
                model.gameObject.AddComponent<HighlightingSystem.Highlighter>();
            }
            model.GetComponent<HighlightingSystem.Highlighter>().ConstantOffImmediate();
        }

        AddCollider();

        UpdateMaterial();
    }

    public virtual void AddCollider()
    {
        // Removing the old collider immediately leaves a single BoxCollider, which the subclasses
        // then fetch and resize.
        if (model.renderers[0].GetComponent<BoxCollider>())
        {
            DestroyImmediate(model.renderers[0].GetComponent<BoxCollider>());
        }
        model.renderers[0].gameObject.AddComponent<BoxCollider>();
        model.renderers[0].gameObject.layer = Global.inst.layerStatel;
    }
}
