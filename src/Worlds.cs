/*
 * Defines the XML-serializable tree of world and level records: a Worlds root holds six WorldData
 * entries, each holding an array of LevelData records with a name, a map position and int arrays
 * for pointer and music.
 */
using System;
using System.Xml.Serialization;

namespace Afterdeath
{
    [Serializable()]
    public class Worlds
    {
        public Worlds()
        {
            // Level counts per world index are 36, 35, 35, 35, 20 and 40; every record starts
            // empty.
            WorldDatas = new WorldData[6];
            for (int i = 0; i < 6; i++)
            {
                if ( i == 0 )
                    WorldDatas[i] = new WorldData(36);
                else if (i == 4)
                    WorldDatas[i] = new WorldData(20);
                else if (i == 5)
                    WorldDatas[i] = new WorldData(40);
                else
                    WorldDatas[i] = new WorldData(35);
            }
        }

        public WorldData[] WorldDatas { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class WorldData
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one fills 35 empty levels.
        /// </summary>
        public WorldData()
        {
            LevelDatas = new LevelData[35];
            for (int i = 0; i < 35; i++)
            {
                LevelDatas[i] = new LevelData();
            }
        }

        /// <summary>
        /// The array length equals levels, and every slot gets its own LevelData; a negative count
        /// makes the allocation throw.
        /// </summary>
        public WorldData(int levels)
        {
            LevelDatas = new LevelData[levels];
            for (int i = 0; i < levels; i++)
            {
                LevelDatas[i] = new LevelData();
            }
        }
        
        
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("positionX")]
        public float positionX { get; set; }

        [XmlAttribute("positionY")]
        public float positionY { get; set; }

        public LevelData[] LevelDatas { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class LevelData
    {
        public LevelData()
        {

        }

        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("positionX")]
        public float positionX { get; set; }

        [XmlAttribute("positionY")]
        public float positionY { get; set; }

        /// <summary>
        /// Both arrays are null until they are set; nothing here allocates them.
        /// </summary>
        [XmlAttribute("pointer")]
        public int[] pointer { get; set; }

        [XmlAttribute("music")]
        public int[] music { get; set; }
    }

}
