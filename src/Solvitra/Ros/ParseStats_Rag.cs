/*
 * Turns stat definitions from XML files into CSV rows. StatDefinition maps a stat type name to one
 * of three value kinds and parses a default value by that kind. Its static GetRosTypeString gives
 * the column type text that ReadInXml stores. ReadInXml appends one Stat per profile stat, or one
 * per character slot, to the shared Stats list, and hashes names through atString to get Ids. It
 * can be called for several files in turn, and each call adds to the same list. WriteToCsv then
 * writes a header and every collected row to a writer the caller owns.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

namespace Solvitra.Ros
{
    /// <summary>
    /// Typed form of one stat. The constructor resolves the type name, parses the default by that
    /// type, and rejects an empty name, an unknown type or an empty default.
    /// </summary>
    public class StatDefinition
    {
        /// <summary>
        /// Value kinds a type name can resolve to. Invalid marks a name GetRosType does not know,
        /// and IsAllowedType accepts only the other three.
        /// </summary>
        public enum RosDataType
        {
            Invalid = -1,
            Int = 0,
            Float = 1,
            Int64 = 2
        }

        public readonly int Id;
        public readonly string Name;
        public readonly RosDataType Type;
        public readonly int Group;
        /// <summary>
        /// Boxed Int32, Int64 or float matching Type, produced by ParseRosValue; it is non-null
        /// once construction succeeds.
        /// </summary>
        public readonly object DefaultValue;
        public readonly int VersionId;
        /// <summary>
        /// Kept as the given text and never parsed, like MaxVelocityDelta.
        /// </summary>
        public readonly string  MaxVelocitySeconds;
        public readonly string  MaxVelocityDelta;
        public readonly string UserData;
        public readonly string Comment;

        public StatDefinition(int statId, 
                              string statName,
                              int versionId,
                              string type,
                              int  group,
                              string defaultValue,
                              string maxVelocitySeconds,
                              string maxVelocityDelta,
                              string userData,
                              string comment)
        {
            Id = statId;
            Name = statName;
            VersionId = versionId;
            // Type must be assigned before the next line, because ParseRosValue switches on it;
            // with the two lines swapped every default would be parsed against Invalid.
            Type = GetRosType(type);
            // With an unknown type and a non-empty default, ParseRosValue throws its own Exception
            // here, before the name check. Text that does not parse throws FormatException here as
            // well. The type ArgumentException below therefore fires only when the default is
            // empty.
            DefaultValue = ParseRosValue(defaultValue);
            MaxVelocitySeconds = maxVelocitySeconds;
            MaxVelocityDelta = maxVelocityDelta;
            UserData = userData;
            Comment  = comment;
            Group    = group;

            if (String.IsNullOrEmpty(Name))
            {
                throw new System.ArgumentException("statName");
            }

            if (!IsAllowedType(Type))
            {
                throw new System.ArgumentException("type");
            }

            // Reached only when defaultValue was null or empty, since those are the only inputs
            // for which ParseRosValue returns null.
            if (DefaultValue == null)
            {
                throw new System.ArgumentException("defaultValue");
            }
        }

        public static bool IsAllowedType(RosDataType type)
        {
            return type == RosDataType.Int64 || type == RosDataType.Float || type == RosDataType.Int;
        }

        /// <summary>
        /// Parses val by this instance's Type and boxes the result: Int gives Int32, Int64 gives
        /// Int64 and Float gives float. The Parse calls use the current culture, so the decimal
        /// separator they accept follows that culture. Text out of range, such as "3000000000" for
        /// Int, throws OverflowException.
        /// </summary>
        public object ParseRosValue(string val)
        {
            // Null or empty input yields null, which the constructor turns into an
            // ArgumentException.
            if (String.IsNullOrEmpty(val))
            {  
                return null;
            }    

            switch (Type)
            {
                case RosDataType.Int64:
                    return Int64.Parse(val);
                case RosDataType.Float:
                    return float.Parse(val);
                case RosDataType.Int:
                    return Int32.Parse(val);
            }

            throw new System.Exception("Unknown data type: " + Type.ToString());
        }

        /// <summary>
        /// Resolves a stat type name, compared without regard to case. float gives Float; int,
        /// bool, label, u8, u16 and profilesetting give Int; u32, u64, date, pos, packed and userid
        /// give Int64; anything else gives Invalid. A null typeString throws at the first ToUpper.
        /// GetRosTypeString must map the same names to the matching text.
        /// </summary>
        public static RosDataType GetRosType(string typeString)
        {
            //float, int, bool, label, u8, u16, u32, u64, date, pos, packed, and userid
            RosDataType type = RosDataType.Invalid;
            
            if (typeString.ToUpper().Equals("FLOAT", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Float;
            }
            else if (typeString.ToUpper().Equals("INT", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int;
            }
            else if (typeString.ToUpper().Equals("BOOL", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int;
            }
            else if (typeString.ToUpper().Equals("LABEL", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int;
            }
            else if (typeString.ToUpper().Equals("U8", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int;
            }
            else if (typeString.ToUpper().Equals("U16", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int;
            }
            else if (typeString.ToUpper().Equals("U32", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int64;
            }
            else if (typeString.ToUpper().Equals("U64", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int64;
            }
            else if (typeString.ToUpper().Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int64;
            }
            else if (typeString.ToUpper().Equals("POS", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int64;
            }
            else if (typeString.ToUpper().Equals("PACKED", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int64;
            }
            else if (typeString.ToUpper().Equals("USERID", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int64;
            }
            else if (typeString.ToUpper().Equals("PROFILESETTING", StringComparison.InvariantCultureIgnoreCase))
            {
                type = RosDataType.Int;
            }
           
            return type;
        }

        /// <summary>
        /// Uses the same name table as GetRosType but yields column type text: "float" for the
        /// Float name, "int" for Int names and "bigint" for Int64 names. Any other name, including
        /// "string", yields "UNKNOWN".
        /// </summary>
        public static string GetRosTypeString(string typeString)
        {
            //float, int, bool, label, u8, u16, u32, u64, date, pos, packed, and userid

            if (typeString.ToUpper().Equals("FLOAT", StringComparison.InvariantCultureIgnoreCase))
            {
                return "float";
            }
            else if (typeString.ToUpper().Equals("INT", StringComparison.InvariantCultureIgnoreCase))
            {
                return "int";
            }
            else if (typeString.ToUpper().Equals("BOOL", StringComparison.InvariantCultureIgnoreCase))
            {
                return "int";
            }
            else if (typeString.ToUpper().Equals("LABEL", StringComparison.InvariantCultureIgnoreCase))
            {
                return "int";
            }
            else if (typeString.ToUpper().Equals("U8", StringComparison.InvariantCultureIgnoreCase))
            {
                return "int";
            }
            else if (typeString.ToUpper().Equals("U16", StringComparison.InvariantCultureIgnoreCase))
            {
                return "int";
            }
            else if (typeString.ToUpper().Equals("U32", StringComparison.InvariantCultureIgnoreCase))
            {
                return "bigint";
            }
            else if (typeString.ToUpper().Equals("U64", StringComparison.InvariantCultureIgnoreCase))
            {
                return "bigint";
            }
            else if (typeString.ToUpper().Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
            {
                return "bigint";
            }
            else if (typeString.ToUpper().Equals("POS", StringComparison.InvariantCultureIgnoreCase))
            {
                return "bigint";
            }
            else if (typeString.ToUpper().Equals("PACKED", StringComparison.InvariantCultureIgnoreCase))
            {
                return "bigint";
            }
            else if (typeString.ToUpper().Equals("USERID", StringComparison.InvariantCultureIgnoreCase))
            {
                return "bigint";
            }
            else if (typeString.ToUpper().Equals("PROFILESETTING", StringComparison.InvariantCultureIgnoreCase))
            {
                return "int";
            }

            return "UNKNOWN";
        }
    }

    /// <summary>
    /// The XmlRoot and XmlElement attributes give the shape XmlSerializer would use: a ProfileStats
    /// root with one Stat element per list entry, and each field written as an attribute.
    /// </summary>
    [XmlRootAttribute("ProfileStats")] 
    public class MetadataParser
    {
        /// <summary>
        /// Column order of the CSV. Each value is an array index and each name is the header text,
        /// so renaming or reordering a member changes the output. COLUMN_COUNT, which is 11, sizes
        /// every row.
        /// </summary>
        private enum CsvColumn
        {
            Id = 0,
            Name,
            Type,
            Group,
            Default,
            Min,
            Max,
            MaxVelocitySeconds,
            MaxVelocityDelta,
            UserData,
            Comment,
            COLUMN_COUNT
        }

        /// <summary>
        /// Group numbers written to the Group column: multiplayer groups 0 to 7 and single-player
        /// groups 8 to 11. ReadInXml gives the MP0 to MP4 slots groups 1 to 5 and the SP0 to SP2
        /// slots groups 9 to 11. Groups 0, 6, 7 and 8 are left for stats that are not per
        /// character.
        /// </summary>
        private enum CsvGroups
        {
            GRP_MP_START       = 0,
            GRP_MP_0           = 0,
            GRP_MP_1,
            GRP_MP_2,
            GRP_MP_3,
            GRP_MP_4,
            GRP_MP_5,
            GRP_MP_6,
            GRP_MP_7,
            GRP_MP_END         = GRP_MP_7,
            GRP_SP_START       = 8,
            GRP_SP_0           = 8,
            GRP_SP_1,
            GRP_SP_2,
            GRP_SP_3,
            GRP_SP_END         = GRP_SP_3
        }

        [XmlElement("Stat")]
        public List<Stat> Stats = new List<Stat>();
        /// <summary>
        /// One CSV row. Because it is a struct, Add stores a copy and every read from the list
        /// returns a copy.
        /// </summary>
        public struct Stat
        {
            [XmlAttribute("Id")]
            public Int64 Id;
            [XmlAttribute("Name")]
            public String Name;
            [XmlAttribute("Type")]
            public String Type;
            [XmlAttribute("Group")]
            public String Group;
            [XmlAttribute("Default")]
            public String DefaultValue;
            [XmlAttribute("Min")]
            public String MinValue;
            [XmlAttribute("Max")]
            public String MaxValue;
            [XmlAttribute("MaxVelocitySeconds")]
            public String MaxVelocitySeconds;
            [XmlAttribute("MaxVelocityDelta")]
            public String MaxVelocityDelta;
            [XmlAttribute("UserData")]
            public String UserData;
            [XmlAttribute("Comment")]
            public String Comment;
        }

        /// <summary>
        /// Reads the 32-bit hash as a signed Int32 and widens it. Values up to 0x7FFFFFFF pass
        /// through, and larger ones get the upper 32 bits set. For v = 0x80000000, i starts as
        /// 0xFFFFFFFF, shifts to 0xFFFFFFFF00000000, and the OR yields 0xFFFFFFFF80000000, which is
        /// -2147483648. For v = 0xFFFFFFFF the result is -1.
        /// </summary>
        static private Int64 ConvertToInt64(UInt32 v)
        {
            if (v > 0x7FFFFFFF)
            {
                Int64 i = 0xFFFFFFFF;
                i <<= 32;
                i |= v;
                return i;
            }
            else
            {
                return v;
            }
        }
        
        /// <summary>
        /// Adds the profile stats of one XML file to Stats and returns true, or prints the
        /// exception and returns false. Any failure, such as a missing Name or Type on one stat,
        /// stops the loop. Rows already added by this call stay in Stats.
        /// </summary>
        public bool ReadInXml(string xmlFile, string platform)
        {
            try
            {
                // A null platform throws at ToUpper, and the call returns false.
                bool isPsn = platform.ToUpper().Equals("PSN", StringComparison.InvariantCultureIgnoreCase);
                bool isXbl = platform.ToUpper().Equals("XBL", StringComparison.InvariantCultureIgnoreCase);
                bool isPc  = platform.ToUpper().Equals("PC", StringComparison.InvariantCultureIgnoreCase);
            
                //Create the XmlDocument.
                XmlDocument doc = new XmlDocument();
                using XmlTextReader reader = new XmlTextReader(xmlFile);
                // With no resolver set, DTDs or entities that point at other files or URLs are not
                // fetched while the document loads.
                reader.XmlResolver = null;
                doc.Load(reader);

                // Matches lowercase stat elements at any depth. The name is case-sensitive, so
                // <Stat> elements are not found. When nothing matches, a message is printed but
                // the call still returns true with nothing added.
                XmlNodeList nodes = doc.GetElementsByTagName("stat");
                if (nodes.Count == 0)
                {
                    Console.Write("\nXML file [" + xmlFile + "] does not contain <stat> element. Load Aborted.");
                }
                else if (nodes.Count > 1)
                {
                    Console.Write("\n");
                    Console.Write("\nXML file [" + xmlFile + "] contains [" + nodes.Count + "] <stat> elements.");
                    Console.Write("\n");
                }

                for (int i = 0; i < nodes.Count; i++)
                {
                    // GetAttribute returns an empty string for a missing attribute, so none of
                    // these values is null. profile, Default and UserData get explicit fallbacks
                    // only when the attribute is absent.
                    XmlElement stat              = nodes[i] as XmlElement;
                    string multiHash             = stat.GetAttribute("Multihash");
                    string name                  = stat.GetAttribute("Name");
                    string type                  = stat.GetAttribute("Type");
                    string group                 = stat.GetAttribute("Group");
                    string profile               = stat.HasAttribute("profile") ? stat.GetAttribute("profile") : "false";
                    string defaultValue          = stat.HasAttribute("Default") ? stat.GetAttribute("Default") : "0";
                    string owner                 = stat.GetAttribute("Owner");
                    string maxVelocitySeconds    = stat.GetAttribute("MaxVelocitySeconds");
                    string maxVelocityDelta      = stat.GetAttribute("MaxVelocityDelta");
                    string userData              = (stat.HasAttribute("UserData")) ? stat.GetAttribute("UserData") : "STAT_FLAG_NEVER_SHOW";
                    string comment               = stat.GetAttribute("Comment");
                    string isCharStat            = stat.GetAttribute("characterStat");
                    string isOnline              = stat.GetAttribute("online");

                    #region validation checks
                    //validation
                    if (name == null || name.Equals(""))
                    {
                        // A throw here ends the read of the whole file through the catch below,
                        // not just this stat.
                        throw new System.ArgumentException("Name argument is NULL");
                    }
                    if (type == null || type.Equals(""))
                    {
                        throw new System.ArgumentException("Type argument is NULL");
                    }
                    // Only a profile attribute that is present but empty reaches this throw, since
                    // an absent one became "false" above. Likewise an empty Default throws, while
                    // a missing Default becomes "0".
                    if (profile == null || profile.Equals(""))
                    {
                        throw new System.ArgumentException("profile argument is NULL");
                    }
                    if (defaultValue == null || defaultValue.Equals(""))
                    {
                        throw new System.ArgumentException("Default argument is NULL");
                    }
                    #endregion

                    // Stats whose profile is not "true", in any letter case, are skipped without a
                    // message.
                    if (profile.ToUpper().Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Stat profileStat = new Stat();
                        if (multiHash.Length == 0)
                        { // Not a multi-part name. Only lookup the primary name.
                            profileStat.Id = ConvertToInt64(atString.atStringHash(name, 0));
                            profileStat.Name = name;
                        }
                        else
                        {
                            //multihash is specified in some stats.. 
                            //if no multihash is specified then the id is generated from the name.
                            profileStat.Id = ConvertToInt64(atString.atStringHash(multiHash, atString.atStringHash(name, 0)));
                            // The Id seeds the hash of multiHash with the finalized hash of name,
                            // so it differs from hashing the joined text. Character stats below
                            // rebuild Name and Id from name alone, so multiHash does not reach
                            // their rows.
                            profileStat.Name = name + multiHash;
                        }
                        // Type names without a match, such as "string", come out as "UNKNOWN"
                        // here. The raw type text is still used for the checks that follow.
                        profileStat.Type = StatDefinition.GetRosTypeString(type);
                        
                        profileStat.DefaultValue = defaultValue;

                        if (type.ToUpper().Equals("STRING", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A string default of "0" stays "0". Any other text is replaced by the
                            // decimal, signed hash of that text, so a word default becomes a
                            // number.
                            if (!defaultValue.Equals("0"))
                            {
                                Int64 hashVal = ConvertToInt64(atString.atStringHash(profileStat.DefaultValue, 0));
                                profileStat.DefaultValue = Convert.ToString(hashVal);
                            }
                        }
                        else if (type.ToUpper().Equals("BOOL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The literal default "true" becomes "1" and "false" becomes "0". Any other
                            // bool default passes through as written.
                            profileStat.DefaultValue = defaultValue.ToUpper().Equals("FALSE") ? "0" : defaultValue.ToUpper().Equals("TRUE") ? "1" : defaultValue;
                        }

                        profileStat.MaxVelocitySeconds = maxVelocitySeconds;
                        profileStat.MaxVelocityDelta = maxVelocityDelta;
                        profileStat.UserData = userData;
                        profileStat.Comment = comment;
                        // Min and Max are always empty for rows read from XML.
                        profileStat.MinValue = "";
                        profileStat.MaxValue = "";
                    
                        //check to see if group is specified
                        bool bGroupSpecified = (group != null && !group.Equals(""));
                        if (bGroupSpecified)
                        { //group is specified - so use it.
                            // A given group is copied as written and is kept for every character
                            // slot below.
                            profileStat.Group = group;
                        }
                        else
                        { //group not specified.. so take a guess based upon if this is a character stat or not.
                            // For a non-character stat without a group: online gives 0, or 6 for
                            // names starting with MPPLY_ and 7 for MPGEN_ (case-sensitive), and
                            // offline gives 8. Character stats leave Group unset here, and the
                            // branch below assigns it per slot.
                            if (!isCharStat.ToUpper().Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (isOnline.ToUpper().Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //if stat name is MPPLY_ set it to profile group so it doesn't get blocked by 
                                    //the csvserver because client can't find the stat when serializing global data 
                                    //during the load character sequence
                                    profileStat.Group = ((int)CsvGroups.GRP_MP_0).ToString();
                                    if (profileStat.Name.StartsWith("MPPLY_", StringComparison.Ordinal))
                                    {
                                        profileStat.Group = ((int)CsvGroups.GRP_MP_6).ToString();
                                    }
                                    else if (profileStat.Name.StartsWith("MPGEN_", StringComparison.Ordinal))
                                    {
                                        profileStat.Group = ((int)CsvGroups.GRP_MP_7).ToString();
                                    }
                                }
                                else
                                {
                                    profileStat.Group = ((int)CsvGroups.GRP_SP_0).ToString();
                                }
                            }
                        }
                        //Create versions of stats for Single Player & Multiplayer Characters.
                        //  MPx for Multiplayer Characters.
                        //      For MP characters, we also create the '_NEXT' versions should we track that separately later.
                        bool bUserId = type.ToUpper().Equals("USERID", StringComparison.InvariantCultureIgnoreCase);
                        // A character stat becomes one row per slot. Online gives MP0_ to MP4_
                        // with groups 1 to 5; offline gives SP0_ to SP2_ with groups 9 to 11. A
                        // userid type adds a _NEXT row after each slot, in the same group. For
                        // example, an online KILLS with no group yields MP0_KILLS in group 1
                        // through MP4_KILLS in group 5, each with an Id hashed from its full name.
                        if (isCharStat.ToUpper().Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (isOnline.ToUpper().Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (!bGroupSpecified)
                                {
                                    // (ushort)0 + 1 is the int 1, and adding "" turns it into the
                                    // text "1".
                                    profileStat.Group = (ushort)CsvGroups.GRP_MP_0 + 1 + "";
                                }
                                // Stat is a struct, so Add stores a copy, and reusing profileStat for
                                // the next slot does not change rows already added.
                                profileStat.Name = "MP0_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    // A _NEXT row needs its own Id, so both Name and Id are
                                    // rebuilt before Add.
                                    profileStat.Name = "MP0_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                                if (!bGroupSpecified)
                                {
                                    profileStat.Group = (ushort)CsvGroups.GRP_MP_0 + 2 + "";
                                }
                                profileStat.Name = "MP1_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "MP1_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                                if (!bGroupSpecified)
                                {
                                    profileStat.Group = (ushort)CsvGroups.GRP_MP_0 + 3 + "";
                                }
                                profileStat.Name = "MP2_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "MP2_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                                if (!bGroupSpecified)
                                {
                                    profileStat.Group = (ushort)CsvGroups.GRP_MP_0 + 4 + "";
                                }
                                profileStat.Name = "MP3_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "MP3_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                                if (!bGroupSpecified)
                                {
                                    profileStat.Group = (ushort)CsvGroups.GRP_MP_0 + 5 + "";
                                }
                                profileStat.Name = "MP4_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "MP4_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                            }
                            //  SPx for Single Player Characters.
                            else
                            {
                                if (!bGroupSpecified)
                                {
                                    // Offline slots count from GRP_SP_0 + 1, so SP0_ lands in
                                    // group 9, not 8.
                                    profileStat.Group = (ushort)CsvGroups.GRP_SP_0 + 1 + "";
                                }
                                profileStat.Name = "SP0_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "SP0_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                                if (!bGroupSpecified)
                                {
                                    profileStat.Group = (ushort)CsvGroups.GRP_SP_0 + 2 + "";
                                }
                                profileStat.Name = "SP1_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "SP1_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                                if (!bGroupSpecified)
                                {
                                    profileStat.Group = (ushort)CsvGroups.GRP_SP_0 + 3 + "";
                                }
                                profileStat.Name = "SP2_" + name; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                if (bUserId)
                                {
                                    profileStat.Name = "SP2_" + name + "_NEXT"; profileStat.Id = ConvertToInt64(atString.atStringHash(profileStat.Name, 0)); Stats.Add(profileStat);
                                }
                            }
                        }
                        else
                        {
                            // A non-character stat adds the single row with the Name and Id built
                            // above, including any multiHash suffix.
                            Stats.Add(profileStat);
                        }
                    }//was a profile stat
                }//loop over <stat> elements.

                // Returns true even when no stat was added.
                return true;
            }//try
            catch (System.Exception e)
            {
                // Every exception, from loading or from a single stat, ends here, and the caller
                // sees only false.
                Console.Write("\n Error - " + e.ToString());
                return false;
            }
        }//ReadInXml

        /// <summary>
        /// Writes the header and one line per Stats entry, with fields joined by commas and no
        /// quoting, and returns false after printing any exception. All lines are built before the
        /// first write, so a failure while building writes nothing. The writer is neither flushed
        /// nor closed here; the caller owns it.
        /// </summary>
        public bool WriteToCsv(StreamWriter writer)
        {

            try
            {
                List<string[]> csvData = new List<string[]>();

                //Create the header data.
                string[] headerColumns = new string[(int)CsvColumn.COLUMN_COUNT];
                // Header text is the enum member name, so the first line reads
                // Id,Name,Type,Group,Default,Min,Max,MaxVelocitySeconds,MaxVelocityDelta,UserData,Comment.
                headerColumns[(int)CsvColumn.Id]                    = CsvColumn.Id.ToString(); 
                headerColumns[(int)CsvColumn.Name]                  = CsvColumn.Name.ToString();
                headerColumns[(int)CsvColumn.Type]                  = CsvColumn.Type.ToString();
                headerColumns[(int)CsvColumn.Group]                 = CsvColumn.Group.ToString();
                headerColumns[(int)CsvColumn.Default]               = CsvColumn.Default.ToString();
                headerColumns[(int)CsvColumn.Min]                   = CsvColumn.Min.ToString();
                headerColumns[(int)CsvColumn.Max]                   = CsvColumn.Max.ToString();
                headerColumns[(int)CsvColumn.MaxVelocitySeconds]    = CsvColumn.MaxVelocitySeconds.ToString();
                headerColumns[(int)CsvColumn.MaxVelocityDelta]      = CsvColumn.MaxVelocityDelta.ToString();
                headerColumns[(int)CsvColumn.UserData]              = CsvColumn.UserData.ToString();
                headerColumns[(int)CsvColumn.Comment]               = CsvColumn.Comment.ToString();
                csvData.Add(headerColumns);

                //Create the data.
                for (int i=0; i<Stats.Count; i++)
                {
                    // stat is a copy of the struct, so the replacement below changes only this
                    // row's output, not the entry in Stats.
                    Stat stat                   = Stats[i];
                    string[] dataColumns        = new string[(int)CsvColumn.COLUMN_COUNT];

                    //catch any comments with commas and replace with semi-colon
                    stat.UserData = stat.UserData.Replace(',', ';');
                    // Only UserData and Comment get this replacement; other fields are written as
                    // they are, so a comma in one of them would split it into two columns. Rows
                    // from ReadInXml never hold null in these two fields. A null would throw here
                    // and make the method return false.
                    stat.Comment = stat.Comment.Replace(',', ';');

                    dataColumns[(int)CsvColumn.Id]                 = stat.Id.ToString();
                    dataColumns[(int)CsvColumn.Name]               = stat.Name;
                    dataColumns[(int)CsvColumn.Type]               = stat.Type;
                    dataColumns[(int)CsvColumn.Group]              = stat.Group;
                    // DefaultValue is already text, so ToString returns it unchanged.
                    dataColumns[(int)CsvColumn.Default]            = stat.DefaultValue.ToString();
                    // A null Min or Max becomes an empty field. String.Join also writes any other
                    // null field as empty.
                    dataColumns[(int)CsvColumn.Min]                = stat.MinValue == null ? "" : stat.MinValue;
                    dataColumns[(int)CsvColumn.Max]                = stat.MaxValue == null ? "" : stat.MaxValue;
                    dataColumns[(int)CsvColumn.MaxVelocitySeconds] = stat.MaxVelocitySeconds;
                    dataColumns[(int)CsvColumn.MaxVelocityDelta]   = stat.MaxVelocityDelta;
                    dataColumns[(int)CsvColumn.UserData]           = stat.UserData;
                    dataColumns[(int)CsvColumn.Comment]            = stat.Comment;
                    csvData.Add(dataColumns);
                }

                foreach(string[] columns in csvData)
                {
                    // If a write fails partway through, the lines already written stay in the
                    // writer's buffer.
                    writer.WriteLine(String.Join(",", columns));
                }
                return true;
            }

            catch (System.Exception e)
            {
                Console.Write("\n Error - " + e.ToString());
                return false;
            }
        }//WriteToCsv
    }
}
