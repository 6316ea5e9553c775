/*
 * Three property attributes that mark serialized fields; each carries a UseDefaultTagFieldDrawer
 * flag that defaults to false.
 */
using UnityEngine;


public class SoundTableAttribute : PropertyAttribute
{
    public bool UseDefaultTagFieldDrawer = false;
}
public class ConfigurationSectionAttribute : PropertyAttribute
{
    public bool UseDefaultTagFieldDrawer = false;
}
public class GridTypeAttribute : PropertyAttribute
{
    public bool UseDefaultTagFieldDrawer = false;
}
