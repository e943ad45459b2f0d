/*
 * Holds the levels returned by a level export.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class LevelOutput
    {
        /// <summary>
        /// Shortcut into the container's levels; the container is created up front, so a new
        /// instance already has one.
        /// </summary>
        [XmlIgnore]
        public Collection<Level> Levels => LevelsContainer.Levels;

        [XmlElement("levels")]
        public LevelsContainer LevelsContainer { get; set; } = new LevelsContainer();
    }
}
