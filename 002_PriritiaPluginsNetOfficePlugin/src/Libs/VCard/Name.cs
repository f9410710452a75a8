/*
 * Holds the five parts of a vCard N value. VCard.ToStream writes them in constructor order,
 * separated by semicolons.
 */
namespace Priritia.Plugins.NetOfficePlugin.Libs.VCard
{
    /// <summary>The structured name of a vCard (N property).</summary>
    public class Name
    {
        /// <summary>
        /// Null parts are written as empty, and N is left out only when all five are empty.
        /// </summary>
        public Name(string familyName, string givenName, string additionalNames, string prefix, string suffix)
        {
            FamilyName = familyName;
            GivenName = givenName;
            AdditionalNames = additionalNames;
            Prefix = prefix;
            Suffix = suffix;
        }

        public string FamilyName { get; private set; }

        public string GivenName { get; private set; }

        public string AdditionalNames { get; private set; }

        public string Prefix { get; private set; }

        public string Suffix { get; private set; }
    }
}
