/*
 * Defines the save-data tree for player progress, shaped for XML serialization. Progress holds
 * per-world progress, a soul collection and overall statistics stored as XML attributes. Each
 * constructor pre-fills its arrays so a new profile has an object in every slot. There are six
 * worlds sized 36, 35, 35, 35, 20 and 40 levels, seven high-score records per level, and 40 soul
 * entries.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Afterdeath
{
    [Serializable]
    public class Progress
    {
        public Progress()
        {
            // The level count of each world is fixed here. For example, index 0 gets 36, index 4
            // gets 20, index 5 gets 40, and indices 1 to 3 fall through to 35.
            WorldDatas = new WorldProgress[6]; 
            for (int world = 0; world < 6; world++)
            {
                if(world ==0)
                {
                    WorldDatas[world] = new WorldProgress(36);
                }
               else if(world == 4)
                {
                    WorldDatas[world] = new WorldProgress(20);
                }
               else if(world == 5)
                {
                    WorldDatas[world] = new WorldProgress(40);
                }
                else
                {
                    WorldDatas[world] = new WorldProgress(35);
                }
            }
            SoulCollection = new Souls();
            
        }
        public WorldProgress[] WorldDatas { get; set; }
        public Souls SoulCollection { get; set; }
        /// <summary>
        /// XmlAttribute stores each statistic as an attribute on the Progress element rather than
        /// as a child element.
        /// </summary>
        [XmlAttribute("bounceJumps")]
        public int bounceJumps { get; set; }
        [XmlAttribute("airTime")]
        public float airTime { get; set; }
        [XmlAttribute("fastestTime")]
        public float fastestTime { get; set; }
        [XmlAttribute("totalJumps")]
        public int totalJumps { get; set; }
        [XmlAttribute("totalDeaths")]
        public int totalDeaths { get; set; }
        [XmlAttribute("nearDeaths")]
        public int nearDeaths { get; set; }
        [XmlAttribute("slideTime")]
        public float slideTime { get; set; }
        [XmlAttribute("soulsObtained")]
        public int soulsObtained { get; set; }
        [XmlAttribute("itemsObtained")]
        public int itemsObtained { get; set; }

    }


    /// <summary>
    /// AnonymousType keeps the serializer from emitting this as a separately named type in a
    /// generated schema.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class WorldProgress
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one allocates 35 levels whatever
        /// the world.
        /// </summary>
        public WorldProgress()
        {
            LevelDatas = new LevelProgress[35];
            for (int level = 0; level < 35;level++ )
            {
                LevelDatas[level] = new LevelProgress();
            }
        }
        /// <summary>
        /// The sized constructor lets Progress give each world its own level count.
        /// </summary>
        public WorldProgress(int levels)
        {
            LevelDatas = new LevelProgress[levels];
            for (int level = 0; level < levels; level++)
            {
                LevelDatas[level] = new LevelProgress();
            }
        }
        public LevelProgress[] LevelDatas { get; set; }

    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class LevelProgress
    {
        public LevelProgress()
        {
            
            // Seven slots, indexed 0 to 6, all created up front so indexing into a new profile
            // never finds null.
            highScores = new CharacterHighScore[7];
            for(int score = 0; score < 7; score++)
            {
                highScores[score] = new CharacterHighScore();
            }
        }
        [XmlAttribute("name")]
        public string name { get;  set;}
        [XmlAttribute("completed")]
        public bool completed { get; set; }
        [XmlAttribute("soulObtained")]
        public int soulObtained { get; set; }
        [XmlAttribute("itemObtained")]
        public int itemObtained { get; set; }

        public CharacterHighScore[] highScores { get; set; } //7 characters

    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class CharacterHighScore
    {
        public CharacterHighScore()
	    {
	    }
        [XmlAttribute("time")]
        public float time { get; set; }
        [XmlAttribute("deaths")]
        public int deaths { get; set; }
        [XmlAttribute("jumps")]
        public int jumps { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class Souls
    {
        public Souls()
	    {
            // Forty soul slots, each starting with collected false and a null name.
            soul = new Soul[40];
            for (int s = 0; s < 40; s++)
            {
                soul[s] = new Soul();
            }
	    }
        public Soul[] soul { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class Soul
    {
        public Soul()
        {
        }
        [XmlAttribute("name")]
        public string name { get; set;}
        [XmlAttribute("collected")]
        public bool collected { get; set; }
    }


    
}
