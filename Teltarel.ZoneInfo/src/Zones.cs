/*
 * Gives fixed tz-database zone identifiers typed C# names, so callers write Zones.Europe.Paris
 * instead of passing the string "Europe/Paris" to TzTimeInfo.GetZone themselves. Each nested class
 * stands for the first segment of an identifier, such as Africa or Pacific. The classes nested
 * inside America stand for a middle segment, so a property's full access path follows its
 * identifier segment by segment. Every property is a static getter that calls TzTimeInfo.GetZone
 * with one string literal each time it is read. Nothing here stores, caches or checks the result,
 * so all lookup behaviour lives in TzTimeInfo. No type here holds state or can be created from
 * outside, so callers have no setup step and no call order to follow.
 */
namespace Teltarel.ZoneInfo
{
    /// <summary>
    /// Root container for the region classes. Its only member besides the private constructor is
    /// the set of nested classes, so it exists to form the first part of paths such as
    /// Zones.Asia.Tokyo.
    /// </summary>
    public sealed class Zones
    {
        /// <summary>
        /// Private, so code outside the class cannot write new Zones(). Together with sealed, this
        /// keeps the type a namespace-like holder that cannot be created or derived from. Every
        /// nested class below repeats the same pair of modifiers.
        /// </summary>
        private Zones() { }

        /// <summary>
        /// Holds the identifiers whose first segment is Africa. As in every class here, properties
        /// are in alphabetical order of their names. Each name is the identifier's last segment
        /// copied verbatim, so Abidjan maps to "Africa/Abidjan".
        /// </summary>
        public sealed class Africa
        {
            /// <summary>
            /// Blocks instantiation; every member of the class is static, so an instance would have
            /// nothing to hold.
            /// </summary>
            private Africa() { }
            /// <summary>
            /// Expression-bodied getter: every read runs TzTimeInfo.GetZone("Africa/Abidjan") again
            /// instead of returning a stored value. Code that uses a zone many times, for example
            /// inside a loop, can read the property once into a local. Whether two reads give back
            /// the same object depends on GetZone, not on this class.
            /// </summary>
            public static TzTimeZone Abidjan => TzTimeInfo.GetZone("Africa/Abidjan");

            /// <summary>
            /// The class has no static fields and no static constructor, so touching Zones.Africa
            /// does no work by itself. A lookup happens only when a property such as this one is
            /// actually read.
            /// </summary>
            public static TzTimeZone Algiers => TzTimeInfo.GetZone("Africa/Algiers");

            public static TzTimeZone Bissau => TzTimeInfo.GetZone("Africa/Bissau");

            /// <summary>
            /// Nothing here catches exceptions. Anything GetZone throws for "Africa/Cairo" surfaces
            /// directly at the point where the caller reads Cairo.
            /// </summary>
            public static TzTimeZone Cairo => TzTimeInfo.GetZone("Africa/Cairo");

            public static TzTimeZone Casablanca => TzTimeInfo.GetZone("Africa/Casablanca");

            public static TzTimeZone Ceuta => TzTimeInfo.GetZone("Africa/Ceuta");

            /// <summary>
            /// The underscore in El_Aaiun belongs to the identifier itself, so the property name
            /// and the last segment of the literal are identical. Names differ from their literals
            /// only where the identifier has a character that a C# name cannot hold, as in the
            /// hyphenated entries further down.
            /// </summary>
            public static TzTimeZone El_Aaiun => TzTimeInfo.GetZone("Africa/El_Aaiun");

            public static TzTimeZone Johannesburg => TzTimeInfo.GetZone("Africa/Johannesburg");

            public static TzTimeZone Juba => TzTimeInfo.GetZone("Africa/Juba");

            public static TzTimeZone Khartoum => TzTimeInfo.GetZone("Africa/Khartoum");

            public static TzTimeZone Lagos => TzTimeInfo.GetZone("Africa/Lagos");

            public static TzTimeZone Maputo => TzTimeInfo.GetZone("Africa/Maputo");

            public static TzTimeZone Monrovia => TzTimeInfo.GetZone("Africa/Monrovia");

            public static TzTimeZone Nairobi => TzTimeInfo.GetZone("Africa/Nairobi");

            public static TzTimeZone Ndjamena => TzTimeInfo.GetZone("Africa/Ndjamena");

            public static TzTimeZone Sao_Tome => TzTimeInfo.GetZone("Africa/Sao_Tome");

            public static TzTimeZone Tripoli => TzTimeInfo.GetZone("Africa/Tripoli");

            public static TzTimeZone Tunis => TzTimeInfo.GetZone("Africa/Tunis");

            /// <summary>
            /// Last Africa entry. A new zone for this region goes in its alphabetical place, with
            /// the literal spelled exactly as GetZone expects. The compiler checks the property
            /// name but never the contents of the string.
            /// </summary>
            public static TzTimeZone Windhoek => TzTimeInfo.GetZone("Africa/Windhoek");

        }

        /// <summary>
        /// Region class for identifiers that start with America. Its two-segment zones come first
        /// as direct properties. They are followed by four nested classes, Argentina, Indiana,
        /// Kentucky and North_Dakota, for identifiers with three segments.
        /// </summary>
        public sealed class America
        {
            /// <summary>
            /// Private like every constructor in this file; America is used only through its static
            /// members and nested classes.
            /// </summary>
            private America() { }
            /// <summary>
            /// Like every property in this file, Adak has no setter and takes no arguments, so the
            /// link between name and identifier is fixed at compile time. Changing which zone Adak
            /// returns means editing this literal.
            /// </summary>
            public static TzTimeZone Adak => TzTimeInfo.GetZone("America/Adak");

            public static TzTimeZone Anchorage => TzTimeInfo.GetZone("America/Anchorage");

            public static TzTimeZone Araguaina => TzTimeInfo.GetZone("America/Araguaina");

            public static TzTimeZone Asuncion => TzTimeInfo.GetZone("America/Asuncion");

            public static TzTimeZone Bahia => TzTimeInfo.GetZone("America/Bahia");

            public static TzTimeZone Bahia_Banderas => TzTimeInfo.GetZone("America/Bahia_Banderas");

            public static TzTimeZone Barbados => TzTimeInfo.GetZone("America/Barbados");

            public static TzTimeZone Belem => TzTimeInfo.GetZone("America/Belem");

            public static TzTimeZone Belize => TzTimeInfo.GetZone("America/Belize");

            public static TzTimeZone Boa_Vista => TzTimeInfo.GetZone("America/Boa_Vista");

            public static TzTimeZone Bogota => TzTimeInfo.GetZone("America/Bogota");

            public static TzTimeZone Boise => TzTimeInfo.GetZone("America/Boise");

            public static TzTimeZone Cambridge_Bay => TzTimeInfo.GetZone("America/Cambridge_Bay");

            public static TzTimeZone Campo_Grande => TzTimeInfo.GetZone("America/Campo_Grande");

            public static TzTimeZone Cancun => TzTimeInfo.GetZone("America/Cancun");

            public static TzTimeZone Caracas => TzTimeInfo.GetZone("America/Caracas");

            public static TzTimeZone Cayenne => TzTimeInfo.GetZone("America/Cayenne");

            public static TzTimeZone Chicago => TzTimeInfo.GetZone("America/Chicago");

            public static TzTimeZone Chihuahua => TzTimeInfo.GetZone("America/Chihuahua");

            public static TzTimeZone Costa_Rica => TzTimeInfo.GetZone("America/Costa_Rica");

            public static TzTimeZone Cuiaba => TzTimeInfo.GetZone("America/Cuiaba");

            /// <summary>
            /// Grouping follows only the first segment of the literal. Every entry in this class
            /// carries the America/ prefix in its string, whatever the place name suggests.
            /// </summary>
            public static TzTimeZone Danmarkshavn => TzTimeInfo.GetZone("America/Danmarkshavn");

            public static TzTimeZone Dawson => TzTimeInfo.GetZone("America/Dawson");

            /// <summary>
            /// Placed after Dawson because the shorter name is a prefix of this one and sorts
            /// first.
            /// </summary>
            public static TzTimeZone Dawson_Creek => TzTimeInfo.GetZone("America/Dawson_Creek");

            public static TzTimeZone Denver => TzTimeInfo.GetZone("America/Denver");

            public static TzTimeZone Detroit => TzTimeInfo.GetZone("America/Detroit");

            public static TzTimeZone Edmonton => TzTimeInfo.GetZone("America/Edmonton");

            public static TzTimeZone Eirunepe => TzTimeInfo.GetZone("America/Eirunepe");

            public static TzTimeZone El_Salvador => TzTimeInfo.GetZone("America/El_Salvador");

            /// <summary>
            /// Comes before Fortaleza because in ordinal order the underscore (0x5F) sorts ahead of
            /// lowercase letters (from 0x61). The same rule puts Port_au_Prince before Porto_Velho.
            /// </summary>
            public static TzTimeZone Fort_Nelson => TzTimeInfo.GetZone("America/Fort_Nelson");

            public static TzTimeZone Fortaleza => TzTimeInfo.GetZone("America/Fortaleza");

            public static TzTimeZone Glace_Bay => TzTimeInfo.GetZone("America/Glace_Bay");

            public static TzTimeZone Goose_Bay => TzTimeInfo.GetZone("America/Goose_Bay");

            public static TzTimeZone Grand_Turk => TzTimeInfo.GetZone("America/Grand_Turk");

            public static TzTimeZone Guatemala => TzTimeInfo.GetZone("America/Guatemala");

            public static TzTimeZone Guayaquil => TzTimeInfo.GetZone("America/Guayaquil");

            public static TzTimeZone Guyana => TzTimeInfo.GetZone("America/Guyana");

            public static TzTimeZone Halifax => TzTimeInfo.GetZone("America/Halifax");

            public static TzTimeZone Havana => TzTimeInfo.GetZone("America/Havana");

            public static TzTimeZone Hermosillo => TzTimeInfo.GetZone("America/Hermosillo");

            public static TzTimeZone Inuvik => TzTimeInfo.GetZone("America/Inuvik");

            public static TzTimeZone Iqaluit => TzTimeInfo.GetZone("America/Iqaluit");

            public static TzTimeZone Jamaica => TzTimeInfo.GetZone("America/Jamaica");

            public static TzTimeZone Juneau => TzTimeInfo.GetZone("America/Juneau");

            public static TzTimeZone La_Paz => TzTimeInfo.GetZone("America/La_Paz");

            public static TzTimeZone Lima => TzTimeInfo.GetZone("America/Lima");

            public static TzTimeZone Los_Angeles => TzTimeInfo.GetZone("America/Los_Angeles");

            public static TzTimeZone Maceio => TzTimeInfo.GetZone("America/Maceio");

            public static TzTimeZone Managua => TzTimeInfo.GetZone("America/Managua");

            public static TzTimeZone Manaus => TzTimeInfo.GetZone("America/Manaus");

            public static TzTimeZone Martinique => TzTimeInfo.GetZone("America/Martinique");

            public static TzTimeZone Matamoros => TzTimeInfo.GetZone("America/Matamoros");

            public static TzTimeZone Mazatlan => TzTimeInfo.GetZone("America/Mazatlan");

            public static TzTimeZone Menominee => TzTimeInfo.GetZone("America/Menominee");

            public static TzTimeZone Merida => TzTimeInfo.GetZone("America/Merida");

            public static TzTimeZone Metlakatla => TzTimeInfo.GetZone("America/Metlakatla");

            public static TzTimeZone Mexico_City => TzTimeInfo.GetZone("America/Mexico_City");

            public static TzTimeZone Miquelon => TzTimeInfo.GetZone("America/Miquelon");

            public static TzTimeZone Moncton => TzTimeInfo.GetZone("America/Moncton");

            public static TzTimeZone Monterrey => TzTimeInfo.GetZone("America/Monterrey");

            public static TzTimeZone Montevideo => TzTimeInfo.GetZone("America/Montevideo");

            /// <summary>
            /// The underscore appears in the identifier too ("America/New_York"), so the name maps
            /// one to one. Contrast Port_au_Prince below, where underscores stand in for hyphens.
            /// </summary>
            public static TzTimeZone New_York => TzTimeInfo.GetZone("America/New_York");

            public static TzTimeZone Nipigon => TzTimeInfo.GetZone("America/Nipigon");

            public static TzTimeZone Nome => TzTimeInfo.GetZone("America/Nome");

            public static TzTimeZone Noronha => TzTimeInfo.GetZone("America/Noronha");

            public static TzTimeZone Nuuk => TzTimeInfo.GetZone("America/Nuuk");

            public static TzTimeZone Ojinaga => TzTimeInfo.GetZone("America/Ojinaga");

            public static TzTimeZone Panama => TzTimeInfo.GetZone("America/Panama");

            public static TzTimeZone Pangnirtung => TzTimeInfo.GetZone("America/Pangnirtung");

            public static TzTimeZone Paramaribo => TzTimeInfo.GetZone("America/Paramaribo");

            public static TzTimeZone Phoenix => TzTimeInfo.GetZone("America/Phoenix");

            /// <summary>
            /// The identifier contains hyphens, which a C# name cannot, so the property uses
            /// underscores while the literal keeps "America/Port-au-Prince". Code that rebuilds an
            /// identifier from this property's name has to turn those underscores back into
            /// hyphens. Renaming the property never changes the string passed to GetZone.
            /// </summary>
            public static TzTimeZone Port_au_Prince => TzTimeInfo.GetZone("America/Port-au-Prince");

            public static TzTimeZone Porto_Velho => TzTimeInfo.GetZone("America/Porto_Velho");

            public static TzTimeZone Puerto_Rico => TzTimeInfo.GetZone("America/Puerto_Rico");

            public static TzTimeZone Punta_Arenas => TzTimeInfo.GetZone("America/Punta_Arenas");

            public static TzTimeZone Rainy_River => TzTimeInfo.GetZone("America/Rainy_River");

            public static TzTimeZone Rankin_Inlet => TzTimeInfo.GetZone("America/Rankin_Inlet");

            public static TzTimeZone Recife => TzTimeInfo.GetZone("America/Recife");

            public static TzTimeZone Regina => TzTimeInfo.GetZone("America/Regina");

            public static TzTimeZone Resolute => TzTimeInfo.GetZone("America/Resolute");

            public static TzTimeZone Rio_Branco => TzTimeInfo.GetZone("America/Rio_Branco");

            public static TzTimeZone Santarem => TzTimeInfo.GetZone("America/Santarem");

            public static TzTimeZone Santiago => TzTimeInfo.GetZone("America/Santiago");

            public static TzTimeZone Santo_Domingo => TzTimeInfo.GetZone("America/Santo_Domingo");

            public static TzTimeZone Sao_Paulo => TzTimeInfo.GetZone("America/Sao_Paulo");

            public static TzTimeZone Scoresbysund => TzTimeInfo.GetZone("America/Scoresbysund");

            public static TzTimeZone Sitka => TzTimeInfo.GetZone("America/Sitka");

            /// <summary>
            /// The underscore is part of "America/St_Johns" itself and not a substitute for a
            /// hyphen or apostrophe, so the name copies the last segment unchanged.
            /// </summary>
            public static TzTimeZone St_Johns => TzTimeInfo.GetZone("America/St_Johns");

            public static TzTimeZone Swift_Current => TzTimeInfo.GetZone("America/Swift_Current");

            public static TzTimeZone Tegucigalpa => TzTimeInfo.GetZone("America/Tegucigalpa");

            public static TzTimeZone Thule => TzTimeInfo.GetZone("America/Thule");

            public static TzTimeZone Thunder_Bay => TzTimeInfo.GetZone("America/Thunder_Bay");

            public static TzTimeZone Tijuana => TzTimeInfo.GetZone("America/Tijuana");

            public static TzTimeZone Toronto => TzTimeInfo.GetZone("America/Toronto");

            public static TzTimeZone Vancouver => TzTimeInfo.GetZone("America/Vancouver");

            public static TzTimeZone Whitehorse => TzTimeInfo.GetZone("America/Whitehorse");

            public static TzTimeZone Winnipeg => TzTimeInfo.GetZone("America/Winnipeg");

            public static TzTimeZone Yakutat => TzTimeInfo.GetZone("America/Yakutat");

            /// <summary>
            /// Last direct America property. The nested classes that follow use the same pattern
            /// with a three-segment literal.
            /// </summary>
            public static TzTimeZone Yellowknife => TzTimeInfo.GetZone("America/Yellowknife");

            /// <summary>
            /// Nested under America so the path Zones.America.Argentina.Buenos_Aires follows the
            /// identifier "America/Argentina/Buenos_Aires" segment by segment. The class holds no
            /// state and adds only that extra path level.
            /// </summary>
            public sealed class Argentina
            {
                /// <summary>
                /// A private constructor of a nested class is not reachable even from the enclosing
                /// America class, so nothing anywhere creates an Argentina instance.
                /// </summary>
                private Argentina() { }
                /// <summary>
                /// The full three-segment string is written out in the literal. GetZone receives
                /// nothing about the class nesting, so moving this property to another class would
                /// leave the zone it returns unchanged but would break every caller's access path.
                /// </summary>
                public static TzTimeZone Buenos_Aires => TzTimeInfo.GetZone("America/Argentina/Buenos_Aires");

                public static TzTimeZone Catamarca => TzTimeInfo.GetZone("America/Argentina/Catamarca");

                public static TzTimeZone Cordoba => TzTimeInfo.GetZone("America/Argentina/Cordoba");

                public static TzTimeZone Jujuy => TzTimeInfo.GetZone("America/Argentina/Jujuy");

                public static TzTimeZone La_Rioja => TzTimeInfo.GetZone("America/Argentina/La_Rioja");

                public static TzTimeZone Mendoza => TzTimeInfo.GetZone("America/Argentina/Mendoza");

                public static TzTimeZone Rio_Gallegos => TzTimeInfo.GetZone("America/Argentina/Rio_Gallegos");

                public static TzTimeZone Salta => TzTimeInfo.GetZone("America/Argentina/Salta");

                public static TzTimeZone San_Juan => TzTimeInfo.GetZone("America/Argentina/San_Juan");

                public static TzTimeZone San_Luis => TzTimeInfo.GetZone("America/Argentina/San_Luis");

                public static TzTimeZone Tucuman => TzTimeInfo.GetZone("America/Argentina/Tucuman");

                /// <summary>
                /// Last Argentina entry, still alphabetical. Every literal in this class begins
                /// with "America/Argentina/", and a new one must too, since the nesting does not
                /// supply the prefix.
                /// </summary>
                public static TzTimeZone Ushuaia => TzTimeInfo.GetZone("America/Argentina/Ushuaia");

            }

            /// <summary>
            /// Groups the identifiers of the form America/Indiana/Name. As in the other three
            /// nested classes, the class name matches the middle segment exactly.
            /// </summary>
            public sealed class Indiana
            {
                private Indiana() { }
                /// <summary>
                /// Indianapolis sits under Indiana because its literal has the three-segment form
                /// "America/Indiana/Indianapolis". Its place depends on that literal, not on the
                /// city name alone.
                /// </summary>
                public static TzTimeZone Indianapolis => TzTimeInfo.GetZone("America/Indiana/Indianapolis");

                public static TzTimeZone Knox => TzTimeInfo.GetZone("America/Indiana/Knox");

                public static TzTimeZone Marengo => TzTimeInfo.GetZone("America/Indiana/Marengo");

                public static TzTimeZone Petersburg => TzTimeInfo.GetZone("America/Indiana/Petersburg");

                /// <summary>
                /// The underscore in Tell_City is part of the identifier's last segment, so no
                /// character is substituted.
                /// </summary>
                public static TzTimeZone Tell_City => TzTimeInfo.GetZone("America/Indiana/Tell_City");

                public static TzTimeZone Vevay => TzTimeInfo.GetZone("America/Indiana/Vevay");

                public static TzTimeZone Vincennes => TzTimeInfo.GetZone("America/Indiana/Vincennes");

                public static TzTimeZone Winamac => TzTimeInfo.GetZone("America/Indiana/Winamac");

            }

            /// <summary>
            /// Holds only two entries, Louisville and Monticello, both with the "America/Kentucky/"
            /// prefix written out in full.
            /// </summary>
            public sealed class Kentucky
            {
                private Kentucky() { }
                public static TzTimeZone Louisville => TzTimeInfo.GetZone("America/Kentucky/Louisville");

                public static TzTimeZone Monticello => TzTimeInfo.GetZone("America/Kentucky/Monticello");

            }

            /// <summary>
            /// The underscore belongs to the middle segment of these identifiers
            /// ("America/North_Dakota/..."), so the class name copies it unchanged.
            /// </summary>
            public sealed class North_Dakota
            {
                private North_Dakota() { }
                public static TzTimeZone Beulah => TzTimeInfo.GetZone("America/North_Dakota/Beulah");

                /// <summary>
                /// The name is Center because that is the last segment of
                /// "America/North_Dakota/Center". The getter simply looks up that identifier, like
                /// every other property.
                /// </summary>
                public static TzTimeZone Center => TzTimeInfo.GetZone("America/North_Dakota/Center");

                public static TzTimeZone New_Salem => TzTimeInfo.GetZone("America/North_Dakota/New_Salem");

            }

        }

        /// <summary>
        /// Region class for the Antarctica/ prefix, with the same sealed, private-constructor shape
        /// and alphabetical order as the others.
        /// </summary>
        public sealed class Antarctica
        {
            private Antarctica() { }
            public static TzTimeZone Casey => TzTimeInfo.GetZone("Antarctica/Casey");

            public static TzTimeZone Davis => TzTimeInfo.GetZone("Antarctica/Davis");

            public static TzTimeZone Macquarie => TzTimeInfo.GetZone("Antarctica/Macquarie");

            public static TzTimeZone Mawson => TzTimeInfo.GetZone("Antarctica/Mawson");

            public static TzTimeZone Palmer => TzTimeInfo.GetZone("Antarctica/Palmer");

            public static TzTimeZone Rothera => TzTimeInfo.GetZone("Antarctica/Rothera");

            public static TzTimeZone Troll => TzTimeInfo.GetZone("Antarctica/Troll");

            public static TzTimeZone Vostok => TzTimeInfo.GetZone("Antarctica/Vostok");

        }

        /// <summary>
        /// Region class for the Asia/ prefix. It has more direct properties than any class except
        /// America, and each maps its name to "Asia/" plus that same name.
        /// </summary>
        public sealed class Asia
        {
            private Asia() { }
            public static TzTimeZone Almaty => TzTimeInfo.GetZone("Asia/Almaty");

            public static TzTimeZone Amman => TzTimeInfo.GetZone("Asia/Amman");

            public static TzTimeZone Anadyr => TzTimeInfo.GetZone("Asia/Anadyr");

            public static TzTimeZone Aqtau => TzTimeInfo.GetZone("Asia/Aqtau");

            public static TzTimeZone Aqtobe => TzTimeInfo.GetZone("Asia/Aqtobe");

            public static TzTimeZone Ashgabat => TzTimeInfo.GetZone("Asia/Ashgabat");

            public static TzTimeZone Atyrau => TzTimeInfo.GetZone("Asia/Atyrau");

            public static TzTimeZone Baghdad => TzTimeInfo.GetZone("Asia/Baghdad");

            public static TzTimeZone Baku => TzTimeInfo.GetZone("Asia/Baku");

            public static TzTimeZone Bangkok => TzTimeInfo.GetZone("Asia/Bangkok");

            public static TzTimeZone Barnaul => TzTimeInfo.GetZone("Asia/Barnaul");

            public static TzTimeZone Beirut => TzTimeInfo.GetZone("Asia/Beirut");

            public static TzTimeZone Bishkek => TzTimeInfo.GetZone("Asia/Bishkek");

            public static TzTimeZone Brunei => TzTimeInfo.GetZone("Asia/Brunei");

            public static TzTimeZone Chita => TzTimeInfo.GetZone("Asia/Chita");

            public static TzTimeZone Choibalsan => TzTimeInfo.GetZone("Asia/Choibalsan");

            public static TzTimeZone Colombo => TzTimeInfo.GetZone("Asia/Colombo");

            public static TzTimeZone Damascus => TzTimeInfo.GetZone("Asia/Damascus");

            public static TzTimeZone Dhaka => TzTimeInfo.GetZone("Asia/Dhaka");

            public static TzTimeZone Dili => TzTimeInfo.GetZone("Asia/Dili");

            public static TzTimeZone Dubai => TzTimeInfo.GetZone("Asia/Dubai");

            public static TzTimeZone Dushanbe => TzTimeInfo.GetZone("Asia/Dushanbe");

            public static TzTimeZone Famagusta => TzTimeInfo.GetZone("Asia/Famagusta");

            public static TzTimeZone Gaza => TzTimeInfo.GetZone("Asia/Gaza");

            public static TzTimeZone Hebron => TzTimeInfo.GetZone("Asia/Hebron");

            public static TzTimeZone Ho_Chi_Minh => TzTimeInfo.GetZone("Asia/Ho_Chi_Minh");

            /// <summary>
            /// Sorted before Hovd and after Ho_Chi_Minh. With the underscore ordered ahead of
            /// letters, "Ho_" comes before "Hon", which comes before "Hov".
            /// </summary>
            public static TzTimeZone Hong_Kong => TzTimeInfo.GetZone("Asia/Hong_Kong");

            public static TzTimeZone Hovd => TzTimeInfo.GetZone("Asia/Hovd");

            public static TzTimeZone Irkutsk => TzTimeInfo.GetZone("Asia/Irkutsk");

            public static TzTimeZone Jakarta => TzTimeInfo.GetZone("Asia/Jakarta");

            public static TzTimeZone Jayapura => TzTimeInfo.GetZone("Asia/Jayapura");

            public static TzTimeZone Jerusalem => TzTimeInfo.GetZone("Asia/Jerusalem");

            public static TzTimeZone Kabul => TzTimeInfo.GetZone("Asia/Kabul");

            public static TzTimeZone Kamchatka => TzTimeInfo.GetZone("Asia/Kamchatka");

            public static TzTimeZone Karachi => TzTimeInfo.GetZone("Asia/Karachi");

            public static TzTimeZone Kathmandu => TzTimeInfo.GetZone("Asia/Kathmandu");

            public static TzTimeZone Khandyga => TzTimeInfo.GetZone("Asia/Khandyga");

            public static TzTimeZone Kolkata => TzTimeInfo.GetZone("Asia/Kolkata");

            public static TzTimeZone Krasnoyarsk => TzTimeInfo.GetZone("Asia/Krasnoyarsk");

            public static TzTimeZone Kuala_Lumpur => TzTimeInfo.GetZone("Asia/Kuala_Lumpur");

            public static TzTimeZone Kuching => TzTimeInfo.GetZone("Asia/Kuching");

            public static TzTimeZone Macau => TzTimeInfo.GetZone("Asia/Macau");

            public static TzTimeZone Magadan => TzTimeInfo.GetZone("Asia/Magadan");

            public static TzTimeZone Makassar => TzTimeInfo.GetZone("Asia/Makassar");

            public static TzTimeZone Manila => TzTimeInfo.GetZone("Asia/Manila");

            public static TzTimeZone Nicosia => TzTimeInfo.GetZone("Asia/Nicosia");

            public static TzTimeZone Novokuznetsk => TzTimeInfo.GetZone("Asia/Novokuznetsk");

            public static TzTimeZone Novosibirsk => TzTimeInfo.GetZone("Asia/Novosibirsk");

            public static TzTimeZone Omsk => TzTimeInfo.GetZone("Asia/Omsk");

            public static TzTimeZone Oral => TzTimeInfo.GetZone("Asia/Oral");

            public static TzTimeZone Pontianak => TzTimeInfo.GetZone("Asia/Pontianak");

            public static TzTimeZone Pyongyang => TzTimeInfo.GetZone("Asia/Pyongyang");

            public static TzTimeZone Qatar => TzTimeInfo.GetZone("Asia/Qatar");

            public static TzTimeZone Qostanay => TzTimeInfo.GetZone("Asia/Qostanay");

            public static TzTimeZone Qyzylorda => TzTimeInfo.GetZone("Asia/Qyzylorda");

            public static TzTimeZone Riyadh => TzTimeInfo.GetZone("Asia/Riyadh");

            public static TzTimeZone Sakhalin => TzTimeInfo.GetZone("Asia/Sakhalin");

            public static TzTimeZone Samarkand => TzTimeInfo.GetZone("Asia/Samarkand");

            public static TzTimeZone Seoul => TzTimeInfo.GetZone("Asia/Seoul");

            public static TzTimeZone Shanghai => TzTimeInfo.GetZone("Asia/Shanghai");

            public static TzTimeZone Singapore => TzTimeInfo.GetZone("Asia/Singapore");

            public static TzTimeZone Srednekolymsk => TzTimeInfo.GetZone("Asia/Srednekolymsk");

            public static TzTimeZone Taipei => TzTimeInfo.GetZone("Asia/Taipei");

            public static TzTimeZone Tashkent => TzTimeInfo.GetZone("Asia/Tashkent");

            public static TzTimeZone Tbilisi => TzTimeInfo.GetZone("Asia/Tbilisi");

            public static TzTimeZone Tehran => TzTimeInfo.GetZone("Asia/Tehran");

            public static TzTimeZone Thimphu => TzTimeInfo.GetZone("Asia/Thimphu");

            public static TzTimeZone Tokyo => TzTimeInfo.GetZone("Asia/Tokyo");

            public static TzTimeZone Tomsk => TzTimeInfo.GetZone("Asia/Tomsk");

            public static TzTimeZone Ulaanbaatar => TzTimeInfo.GetZone("Asia/Ulaanbaatar");

            public static TzTimeZone Urumqi => TzTimeInfo.GetZone("Asia/Urumqi");

            /// <summary>
            /// A hyphen in the identifier ("Asia/Ust-Nera") becomes an underscore in the property
            /// name. Port_au_Prince under America is the only other literal in this file that
            /// contains a hyphen.
            /// </summary>
            public static TzTimeZone Ust_Nera => TzTimeInfo.GetZone("Asia/Ust-Nera");

            public static TzTimeZone Vladivostok => TzTimeInfo.GetZone("Asia/Vladivostok");

            public static TzTimeZone Yakutsk => TzTimeInfo.GetZone("Asia/Yakutsk");

            public static TzTimeZone Yangon => TzTimeInfo.GetZone("Asia/Yangon");

            public static TzTimeZone Yekaterinburg => TzTimeInfo.GetZone("Asia/Yekaterinburg");

            public static TzTimeZone Yerevan => TzTimeInfo.GetZone("Asia/Yerevan");

        }

        /// <summary>
        /// Holds the identifiers that start with Atlantic/. Like every region class, it exposes
        /// only static getters, so there is no instance data to set up or share.
        /// </summary>
        public sealed class Atlantic
        {
            private Atlantic() { }
            public static TzTimeZone Azores => TzTimeInfo.GetZone("Atlantic/Azores");

            public static TzTimeZone Bermuda => TzTimeInfo.GetZone("Atlantic/Bermuda");

            public static TzTimeZone Canary => TzTimeInfo.GetZone("Atlantic/Canary");

            public static TzTimeZone Cape_Verde => TzTimeInfo.GetZone("Atlantic/Cape_Verde");

            public static TzTimeZone Faroe => TzTimeInfo.GetZone("Atlantic/Faroe");

            public static TzTimeZone Madeira => TzTimeInfo.GetZone("Atlantic/Madeira");

            public static TzTimeZone Reykjavik => TzTimeInfo.GetZone("Atlantic/Reykjavik");

            public static TzTimeZone South_Georgia => TzTimeInfo.GetZone("Atlantic/South_Georgia");

            public static TzTimeZone Stanley => TzTimeInfo.GetZone("Atlantic/Stanley");

        }

        /// <summary>
        /// Region class whose name matches the Australia/ prefix of its literals. Names such as
        /// Broken_Hill and Lord_Howe keep the underscores that are already in their identifiers.
        /// </summary>
        public sealed class Australia
        {
            private Australia() { }
            public static TzTimeZone Adelaide => TzTimeInfo.GetZone("Australia/Adelaide");

            public static TzTimeZone Brisbane => TzTimeInfo.GetZone("Australia/Brisbane");

            public static TzTimeZone Broken_Hill => TzTimeInfo.GetZone("Australia/Broken_Hill");

            public static TzTimeZone Darwin => TzTimeInfo.GetZone("Australia/Darwin");

            public static TzTimeZone Eucla => TzTimeInfo.GetZone("Australia/Eucla");

            public static TzTimeZone Hobart => TzTimeInfo.GetZone("Australia/Hobart");

            public static TzTimeZone Lindeman => TzTimeInfo.GetZone("Australia/Lindeman");

            public static TzTimeZone Lord_Howe => TzTimeInfo.GetZone("Australia/Lord_Howe");

            public static TzTimeZone Melbourne => TzTimeInfo.GetZone("Australia/Melbourne");

            public static TzTimeZone Perth => TzTimeInfo.GetZone("Australia/Perth");

            public static TzTimeZone Sydney => TzTimeInfo.GetZone("Australia/Sydney");

        }

        /// <summary>
        /// Region class for the Europe/ prefix. Each entry follows the same one-literal, one-call
        /// pattern, so adding or removing a zone touches only a single property.
        /// </summary>
        public sealed class Europe
        {
            private Europe() { }
            public static TzTimeZone Amsterdam => TzTimeInfo.GetZone("Europe/Amsterdam");

            public static TzTimeZone Andorra => TzTimeInfo.GetZone("Europe/Andorra");

            public static TzTimeZone Astrakhan => TzTimeInfo.GetZone("Europe/Astrakhan");

            public static TzTimeZone Athens => TzTimeInfo.GetZone("Europe/Athens");

            public static TzTimeZone Belgrade => TzTimeInfo.GetZone("Europe/Belgrade");

            public static TzTimeZone Berlin => TzTimeInfo.GetZone("Europe/Berlin");

            public static TzTimeZone Brussels => TzTimeInfo.GetZone("Europe/Brussels");

            public static TzTimeZone Bucharest => TzTimeInfo.GetZone("Europe/Bucharest");

            public static TzTimeZone Budapest => TzTimeInfo.GetZone("Europe/Budapest");

            public static TzTimeZone Chisinau => TzTimeInfo.GetZone("Europe/Chisinau");

            public static TzTimeZone Copenhagen => TzTimeInfo.GetZone("Europe/Copenhagen");

            public static TzTimeZone Dublin => TzTimeInfo.GetZone("Europe/Dublin");

            public static TzTimeZone Gibraltar => TzTimeInfo.GetZone("Europe/Gibraltar");

            public static TzTimeZone Helsinki => TzTimeInfo.GetZone("Europe/Helsinki");

            public static TzTimeZone Istanbul => TzTimeInfo.GetZone("Europe/Istanbul");

            public static TzTimeZone Kaliningrad => TzTimeInfo.GetZone("Europe/Kaliningrad");

            public static TzTimeZone Kiev => TzTimeInfo.GetZone("Europe/Kiev");

            public static TzTimeZone Kirov => TzTimeInfo.GetZone("Europe/Kirov");

            public static TzTimeZone Lisbon => TzTimeInfo.GetZone("Europe/Lisbon");

            public static TzTimeZone London => TzTimeInfo.GetZone("Europe/London");

            public static TzTimeZone Luxembourg => TzTimeInfo.GetZone("Europe/Luxembourg");

            public static TzTimeZone Madrid => TzTimeInfo.GetZone("Europe/Madrid");

            public static TzTimeZone Malta => TzTimeInfo.GetZone("Europe/Malta");

            public static TzTimeZone Minsk => TzTimeInfo.GetZone("Europe/Minsk");

            public static TzTimeZone Monaco => TzTimeInfo.GetZone("Europe/Monaco");

            public static TzTimeZone Moscow => TzTimeInfo.GetZone("Europe/Moscow");

            public static TzTimeZone Oslo => TzTimeInfo.GetZone("Europe/Oslo");

            public static TzTimeZone Paris => TzTimeInfo.GetZone("Europe/Paris");

            public static TzTimeZone Prague => TzTimeInfo.GetZone("Europe/Prague");

            public static TzTimeZone Riga => TzTimeInfo.GetZone("Europe/Riga");

            public static TzTimeZone Rome => TzTimeInfo.GetZone("Europe/Rome");

            public static TzTimeZone Samara => TzTimeInfo.GetZone("Europe/Samara");

            public static TzTimeZone Saratov => TzTimeInfo.GetZone("Europe/Saratov");

            public static TzTimeZone Simferopol => TzTimeInfo.GetZone("Europe/Simferopol");

            public static TzTimeZone Sofia => TzTimeInfo.GetZone("Europe/Sofia");

            public static TzTimeZone Stockholm => TzTimeInfo.GetZone("Europe/Stockholm");

            public static TzTimeZone Tallinn => TzTimeInfo.GetZone("Europe/Tallinn");

            public static TzTimeZone Tirane => TzTimeInfo.GetZone("Europe/Tirane");

            public static TzTimeZone Ulyanovsk => TzTimeInfo.GetZone("Europe/Ulyanovsk");

            public static TzTimeZone Uzhgorod => TzTimeInfo.GetZone("Europe/Uzhgorod");

            public static TzTimeZone Vienna => TzTimeInfo.GetZone("Europe/Vienna");

            public static TzTimeZone Vilnius => TzTimeInfo.GetZone("Europe/Vilnius");

            public static TzTimeZone Volgograd => TzTimeInfo.GetZone("Europe/Volgograd");

            public static TzTimeZone Warsaw => TzTimeInfo.GetZone("Europe/Warsaw");

            public static TzTimeZone Zaporozhye => TzTimeInfo.GetZone("Europe/Zaporozhye");

            public static TzTimeZone Zurich => TzTimeInfo.GetZone("Europe/Zurich");

        }

        /// <summary>
        /// The class name copies the identifier prefix Indian/ exactly, so the path
        /// Zones.Indian.Mauritius reads the same as the literal "Indian/Mauritius".
        /// </summary>
        public sealed class Indian
        {
            private Indian() { }
            public static TzTimeZone Chagos => TzTimeInfo.GetZone("Indian/Chagos");

            public static TzTimeZone Christmas => TzTimeInfo.GetZone("Indian/Christmas");

            public static TzTimeZone Cocos => TzTimeInfo.GetZone("Indian/Cocos");

            public static TzTimeZone Kerguelen => TzTimeInfo.GetZone("Indian/Kerguelen");

            public static TzTimeZone Mahe => TzTimeInfo.GetZone("Indian/Mahe");

            public static TzTimeZone Maldives => TzTimeInfo.GetZone("Indian/Maldives");

            public static TzTimeZone Mauritius => TzTimeInfo.GetZone("Indian/Mauritius");

            public static TzTimeZone Reunion => TzTimeInfo.GetZone("Indian/Reunion");

        }

        /// <summary>
        /// Last region class. A new region would be another sealed class with a private
        /// constructor, placed alphabetically among these, whose properties spell out the full
        /// identifier in each literal.
        /// </summary>
        public sealed class Pacific
        {
            private Pacific() { }
            public static TzTimeZone Apia => TzTimeInfo.GetZone("Pacific/Apia");

            public static TzTimeZone Auckland => TzTimeInfo.GetZone("Pacific/Auckland");

            public static TzTimeZone Bougainville => TzTimeInfo.GetZone("Pacific/Bougainville");

            public static TzTimeZone Chatham => TzTimeInfo.GetZone("Pacific/Chatham");

            public static TzTimeZone Chuuk => TzTimeInfo.GetZone("Pacific/Chuuk");

            public static TzTimeZone Easter => TzTimeInfo.GetZone("Pacific/Easter");

            public static TzTimeZone Efate => TzTimeInfo.GetZone("Pacific/Efate");

            public static TzTimeZone Fakaofo => TzTimeInfo.GetZone("Pacific/Fakaofo");

            public static TzTimeZone Fiji => TzTimeInfo.GetZone("Pacific/Fiji");

            public static TzTimeZone Funafuti => TzTimeInfo.GetZone("Pacific/Funafuti");

            public static TzTimeZone Galapagos => TzTimeInfo.GetZone("Pacific/Galapagos");

            public static TzTimeZone Gambier => TzTimeInfo.GetZone("Pacific/Gambier");

            public static TzTimeZone Guadalcanal => TzTimeInfo.GetZone("Pacific/Guadalcanal");

            public static TzTimeZone Guam => TzTimeInfo.GetZone("Pacific/Guam");

            public static TzTimeZone Honolulu => TzTimeInfo.GetZone("Pacific/Honolulu");

            public static TzTimeZone Kanton => TzTimeInfo.GetZone("Pacific/Kanton");

            public static TzTimeZone Kiritimati => TzTimeInfo.GetZone("Pacific/Kiritimati");

            public static TzTimeZone Kosrae => TzTimeInfo.GetZone("Pacific/Kosrae");

            public static TzTimeZone Kwajalein => TzTimeInfo.GetZone("Pacific/Kwajalein");

            public static TzTimeZone Majuro => TzTimeInfo.GetZone("Pacific/Majuro");

            public static TzTimeZone Marquesas => TzTimeInfo.GetZone("Pacific/Marquesas");

            public static TzTimeZone Nauru => TzTimeInfo.GetZone("Pacific/Nauru");

            public static TzTimeZone Niue => TzTimeInfo.GetZone("Pacific/Niue");

            public static TzTimeZone Norfolk => TzTimeInfo.GetZone("Pacific/Norfolk");

            public static TzTimeZone Noumea => TzTimeInfo.GetZone("Pacific/Noumea");

            /// <summary>
            /// The underscore is part of "Pacific/Pago_Pago" itself, so the name copies the last
            /// segment unchanged.
            /// </summary>
            public static TzTimeZone Pago_Pago => TzTimeInfo.GetZone("Pacific/Pago_Pago");

            public static TzTimeZone Palau => TzTimeInfo.GetZone("Pacific/Palau");

            public static TzTimeZone Pitcairn => TzTimeInfo.GetZone("Pacific/Pitcairn");

            public static TzTimeZone Pohnpei => TzTimeInfo.GetZone("Pacific/Pohnpei");

            public static TzTimeZone Port_Moresby => TzTimeInfo.GetZone("Pacific/Port_Moresby");

            public static TzTimeZone Rarotonga => TzTimeInfo.GetZone("Pacific/Rarotonga");

            public static TzTimeZone Tahiti => TzTimeInfo.GetZone("Pacific/Tahiti");

            public static TzTimeZone Tarawa => TzTimeInfo.GetZone("Pacific/Tarawa");

            public static TzTimeZone Tongatapu => TzTimeInfo.GetZone("Pacific/Tongatapu");

            public static TzTimeZone Wake => TzTimeInfo.GetZone("Pacific/Wake");

            /// <summary>
            /// Last property in the file, following the same rules as every other: one literal, one
            /// GetZone call per read, and no caching or checking in this class.
            /// </summary>
            public static TzTimeZone Wallis => TzTimeInfo.GetZone("Pacific/Wallis");

        }

    }
}
