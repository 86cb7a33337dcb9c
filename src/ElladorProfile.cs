/*
 * Static front end over one shared Profile that fixes the root name ELLADOR.INI and the section
 * ELLADOR, so each key maps to the XML path //ELLADOR.INI/ELLADOR/key.
 */
using LandaNix;


namespace ZenraZo
{
    public class ElladorProfile
    {

        protected static Profile profile;
        protected static string ProfileName ;
        protected static string SectionName ;

        /// <summary>
        /// Must run before any read or write, otherwise profile is null and those calls throw.
        /// </summary>
        public static void GetProfile()
        {
            profile = new Profile();
             ProfileName = "ELLADOR.INI";
             SectionName = "ELLADOR";
            
        }


        public static int GetElladorProfileInt(string key, int fallback)
        {
            return profile.GetPrivateProfileInt(SectionName, key, fallback, ProfileName);
        }

        public static void WriteZenraZotring(string key, string value)
        {
            profile.WritePrivateProfileString(SectionName, key, value, ProfileName);
        }

        public static string ReadZenraZotring(string key, string fallback)
        {
            return profile.ReadPrivateProfileString(SectionName, key, fallback, ProfileName);
        }

    }
}
