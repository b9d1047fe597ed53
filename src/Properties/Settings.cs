using System.Configuration;

namespace MelleRen.Properties
{
  internal sealed partial class Settings
  {
    /// <summary>
    /// Mono's settings provider hands every setting it has no stored value for (and an empty one
    /// written back as white space) over as an empty text, which would replace the default, so
    /// such settings are given their default.
    /// </summary>
    public Settings()
    {
      SettingsLoaded += (sender, e) =>
      {
        foreach (SettingsPropertyValue value in PropertyValues)
        {
          if (!value.Deserialized && string.IsNullOrWhiteSpace(value.SerializedValue as string))
            value.SerializedValue = value.Property.DefaultValue;
        }
      };
    }
  }
}
