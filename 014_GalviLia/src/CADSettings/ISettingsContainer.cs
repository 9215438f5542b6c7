/*
 * Exposes a read-write PFCADSettings instance for types that carry CAD settings.
 */
using System.Xml.Serialization;
using log4net;
using GalviLia.CADSettings;
using IxreZa;

namespace GalviLia.CADSettings
{
    public interface ISettingsContainer
    {
        PFCADSettings CADSettings { get; set; }
    }
}
