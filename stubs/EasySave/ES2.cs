// Stand-in for Easy Save 2's type system (ES2Type, ES2Writer, ES2Reader, ES2TypeManager, ES2_float):
// just what the game's ES2_* type classes call. Values are written to and read from the binary
// streams held by the writer and reader; types are found by the ES2Type subclasses that exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

/// <summary>
/// Base of a saveable type: the type it handles, its key, and a hash (of the type's full name) that
/// identifies it in saved data.
/// </summary>
public abstract class ES2Type
{
    public int key;
    public int hash;
    public Type type;

    protected ES2Type(Type type)
    {
        this.type = type;
        hash = ES2TypeManager.HashOf(type);
    }

    public abstract void Write(object data, ES2Writer writer);

    public abstract object Read(ES2Reader reader);

    /// <summary>
    /// Reads into an existing object. Types that can only build a new object do not support it.
    /// </summary>
    public virtual void Read(ES2Reader reader, object c)
    {
        throw new NotSupportedException(GetType().Name + " cannot read into an existing " + type.Name + ".");
    }
}

/// <summary>
/// Finds the ES2Type of a type or hash among the ES2Type subclasses in the loaded assemblies.
/// </summary>
public static class ES2TypeManager
{
    private static Dictionary<Type, ES2Type> s_ByType;
    private static Dictionary<int, ES2Type> s_ByHash;
    private static int s_ScannedAssemblyCount;

    /// <summary>
    /// Null when no ES2Type handles exactly this type.
    /// </summary>
    public static ES2Type GetES2Type(Type type)
    {
        ES2Type result;
        if (!registry().TryGetValue(type, out result) && rescanIfNewAssemblies())
        {
            s_ByType.TryGetValue(type, out result);
        }
        return result;
    }

    /// <summary>
    /// Null when no ES2Type has this hash.
    /// </summary>
    public static ES2Type GetES2Type(int hash)
    {
        registry();
        ES2Type result;
        if (!s_ByHash.TryGetValue(hash, out result) && rescanIfNewAssemblies())
        {
            s_ByHash.TryGetValue(hash, out result);
        }
        return result;
    }

    // 32-bit FNV-1a of the type's full name, so a hash is the same in every run.
    internal static int HashOf(Type type)
    {
        uint h = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(type.FullName ?? type.Name))
        {
            h ^= b;
            h *= 16777619;
        }
        return unchecked((int)h);
    }

    private static Dictionary<Type, ES2Type> registry()
    {
        if (s_ByType == null)
        {
            scan();
        }
        return s_ByType;
    }

    private static bool rescanIfNewAssemblies()
    {
        if (AppDomain.CurrentDomain.GetAssemblies().Length == s_ScannedAssemblyCount)
        {
            return false;
        }
        scan();
        return true;
    }

    private static void scan()
    {
        var byType = new Dictionary<Type, ES2Type>();
        var byHash = new Dictionary<int, ES2Type>();
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (Assembly assembly in assemblies)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            foreach (Type t in types)
            {
                if (t == null || t.IsAbstract || !typeof(ES2Type).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }
                ES2Type es2 = (ES2Type)Activator.CreateInstance(t);
                byType[es2.type] = es2;
                byHash[es2.hash] = es2;
            }
        }
        s_ByType = byType;
        s_ByHash = byHash;
        s_ScannedAssemblyCount = assemblies.Length;
    }
}

/// <summary>
/// Writes values to its BinaryWriter: ints directly, other values through their ES2Type.
/// </summary>
public class ES2Writer
{
    public BinaryWriter writer;

    public void Write<T>(T param)
    {
        object value = param;
        if (value is int)
        {
            writer.Write((int)value);
            return;
        }
        if (value == null)
        {
            throw new ArgumentNullException(nameof(param));
        }
        typeFor(value.GetType()).Write(value, this);
    }

    /// <summary>
    /// Writes the length, then each element through the element type's ES2Type.
    /// </summary>
    public void Write<T>(T[] param)
    {
        ES2Type es2 = typeFor(typeof(T));
        writer.Write(param.Length);
        for (int i = 0; i < param.Length; i++)
        {
            es2.Write(param[i], this);
        }
    }

    private static ES2Type typeFor(Type type)
    {
        ES2Type es2 = ES2TypeManager.GetES2Type(type);
        if (es2 == null)
        {
            throw new NotSupportedException("No ES2Type is registered for " + type.FullName + ".");
        }
        return es2;
    }
}

/// <summary>
/// Reads back what ES2Writer wrote, from its BinaryReader.
/// </summary>
public class ES2Reader
{
    public BinaryReader reader;

    public T Read<T>()
    {
        if (typeof(T) == typeof(int))
        {
            return (T)(object)reader.ReadInt32();
        }
        ES2Type es2 = ES2TypeManager.GetES2Type(typeof(T));
        if (es2 == null)
        {
            throw new NotSupportedException("No ES2Type is registered for " + typeof(T).FullName + ".");
        }
        return (T)es2.Read(this);
    }

    /// <summary>
    /// Reads saved data of the given type into an existing object.
    /// </summary>
    public void Read<T>(ES2Type type, object c)
    {
        type.Read(this, c);
    }

    public T[] ReadArray<T>(ES2Type type)
    {
        int length = reader.ReadInt32();
        T[] result = new T[length];
        for (int i = 0; i < length; i++)
        {
            result[i] = (T)type.Read(this);
        }
        return result;
    }
}

public sealed class ES2_float : ES2Type
{
    public ES2_float() : base(typeof(float))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        writer.writer.Write((float)data);
    }

    public override object Read(ES2Reader reader)
    {
        return reader.reader.ReadSingle();
    }
}
