/*
 * Saves a GameObject as the number of its components that have a registered ES2 type, followed by
 * each one's type hash and data. Loading looks up each hash, reuses or adds a component of that
 * type and reads the data into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Supports save/load GameObjects (all their components need to support save/load also).
/// </summary>
public sealed class ES2_GameObject : ES2Type
{
    public ES2_GameObject() : base(typeof(GameObject))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        GameObject go = (GameObject)data;
        Component[] components = go.GetComponents(typeof(Component));
        List<Component> validCompents = new List<Component>();
        foreach (var comp in components)
        {
            // Components with no registered ES2 type are left out, so the count written next
            // matches the entries that follow.
            if (ES2TypeManager.GetES2Type(comp.GetType()) != null)
                validCompents.Add(comp);
        }
        writer.Write(validCompents.Count);
        foreach (var comp in validCompents)
        {
            ES2Type es2 = ES2TypeManager.GetES2Type(comp.GetType());
            writer.Write(es2.hash);
            writer.Write(comp);
        }
    }

    public override void Read(ES2Reader reader, object c)
    {
        GameObject go = (GameObject)c;
        int numComps = reader.Read<Int32>();
        for (int i = 0; i < numComps; i++)
        {
            int hash = reader.Read<int>();
            ES2Type type = ES2TypeManager.GetES2Type(hash);
            // An existing component of the type is reused, otherwise one is added, before its data
            // is read.
            Component comp = (Component)go.GetComponent(type.type);
            if (comp == null)
                comp = (Component)go.AddComponent(type.type);
            reader.Read<object>(type, comp);
        }
    }

    public override object Read(ES2Reader reader)
    {
        // Loading without a target creates a new GameObject and fills it.
        GameObject go = new GameObject();
        Read(reader, go);
        return go;
    }
}
