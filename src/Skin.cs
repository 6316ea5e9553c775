/*
 * Component that bundles a skin's main renderer, its mesh filters and its Inspector-set movement
 * module.
 */
using System.Collections.Generic;
using UnityEngine;

public class Skin : MonoBehaviour
{
    public MeshRenderer MainMeshRenderer;
    public List<MeshFilter> MeshFilters;

    [SerializeField] private IMovementModule m_MovementModule;

    // properties
    public IMovementModule MovementModule
    {
        get { return m_MovementModule; }
    }
}
