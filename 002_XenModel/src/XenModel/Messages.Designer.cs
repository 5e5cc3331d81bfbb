namespace XenAdmin
{
    /// <summary>
    /// The strings of XenAdmin.Messages, read from the resources XenAdmin.Messages of the XenModel assembly.
    /// </summary>
    public partial class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Messages()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("XenAdmin.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
    }
}
