/*
 * Maps one row of the AccountThemePreferenceTypeLink table, joining an account theme to a
 * preference type. DefaultValue is the value the theme supplies, and the two flags decide whether
 * an account or a customer may replace it. Both flags start false, so a new link is fixed at its
 * default.
 */
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A preference type an account theme offers: its default value and whether accounts and
    /// customers may override it.
    /// </summary>
    [DBClass("AccountThemePreferenceTypeLink")]
    public partial class AccountThemePreferenceTypeLink : BaseDBObject
    {
        [DBProp("AccountThemePreferenceTypeLinkID", IsPrimaryKey = true)]
        public long AccountThemePreferenceTypeLinkID
        {
            get { return _AccountThemePreferenceTypeLinkID; }
            set { _AccountThemePreferenceTypeLinkID = value; }
        }
        private long _AccountThemePreferenceTypeLinkID = long.MinValue;

        [DBProp("AccountThemeID")]
        public long AccountThemeID
        {
            get { return _AccountThemeID; }
            set { _AccountThemeID = value; }
        }
        /// <summary>
        /// Foreign key to the theme offering the preference.
        /// </summary>
        private long _AccountThemeID = long.MinValue;

        [DBProp("PreferenceTypeID")]
        public long PreferenceTypeID
        {
            get { return _PreferenceTypeID; }
            set { _PreferenceTypeID = value; }
        }
        /// <summary>
        /// Foreign key to the preference type being offered.
        /// </summary>
        private long _PreferenceTypeID = long.MinValue;

        [DBProp("DefaultValue", MaxLength = 255)]
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set { _DefaultValue = value; }
        }
        /// <summary>
        /// Stored as text, up to 255 characters, whatever the preference type's kind.
        /// </summary>
        private string _DefaultValue = string.Empty;

        [DBProp("AccountCanOverride")]
        public bool AccountCanOverride
        {
            get { return _AccountCanOverride; }
            set { _AccountCanOverride = value; }
        }
        /// <summary>
        /// When false, accounts under this theme keep DefaultValue.
        /// </summary>
        private bool _AccountCanOverride = false;

        [DBProp("CustomerCanOverride")]
        public bool CustomerCanOverride
        {
            get { return _CustomerCanOverride; }
            set { _CustomerCanOverride = value; }
        }
        /// <summary>
        /// When false, customers cannot replace the value.
        /// </summary>
        private bool _CustomerCanOverride = false;
    }
}
