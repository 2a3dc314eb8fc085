/// <summary>
/// Setting keys; UseHD, ModelHDMode and Shadows share the values of HD and AO.
/// </summary>
public enum Setting
{
    HD,
    AO,
    DataCachePath,
    UseHD = HD,
    ModelHDMode = HD,
    Shadows = AO
}
