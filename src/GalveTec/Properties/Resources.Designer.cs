namespace GalveTec.Properties
{
    /// <summary>
    /// Textos de Resources.resx (ventana de membresía)
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("GalveTec.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string MemWindow_btnIniciarSesion_Content => ResourceManager.GetString("MemWindow_btnIniciarSesion_Content", Culture);

        internal static string MemWindow_btnPortalMembresia_Content => ResourceManager.GetString("MemWindow_btnPortalMembresia_Content", Culture);

        internal static string MembershipWindow_portalWeb => ResourceManager.GetString("MembershipWindow_portalWeb", Culture);

        internal static string MembershipWindow_portalWeb_loading => ResourceManager.GetString("MembershipWindow_portalWeb_loading", Culture);

        internal static string frmBĺoqueo_AccessDirect => ResourceManager.GetString("frmBĺoqueo_AccessDirect", Culture);

        internal static string frmBĺoqueo_AccessPassword => ResourceManager.GetString("frmBĺoqueo_AccessPassword", Culture);

        internal static string frmBĺoqueo_BienvenidoMessage => ResourceManager.GetString("frmBĺoqueo_BienvenidoMessage", Culture);

        internal static string frmBĺoqueo_CuentaGrataticaVencida => ResourceManager.GetString("frmBĺoqueo_CuentaGrataticaVencida", Culture);

        internal static string frmBĺoqueo_DiasPlural => ResourceManager.GetString("frmBĺoqueo_DiasPlural", Culture);

        internal static string frmBĺoqueo_EquipoLabel => ResourceManager.GetString("frmBĺoqueo_EquipoLabel", Culture);

        internal static string frmBĺoqueo_ErrorLogin => ResourceManager.GetString("frmBĺoqueo_ErrorLogin", Culture);

        internal static string frmBĺoqueo_ErrorOccurred => ResourceManager.GetString("frmBĺoqueo_ErrorOccurred", Culture);

        internal static string frmBĺoqueo_ErrorOpenPortal => ResourceManager.GetString("frmBĺoqueo_ErrorOpenPortal", Culture);

        internal static string frmBĺoqueo_ErrorOpenPortalPost => ResourceManager.GetString("frmBĺoqueo_ErrorOpenPortalPost", Culture);

        internal static string frmBĺoqueo_FillFields => ResourceManager.GetString("frmBĺoqueo_FillFields", Culture);

        internal static string frmBĺoqueo_ForgotYourPasswordSuffix => ResourceManager.GetString("frmBĺoqueo_ForgotYourPasswordSuffix", Culture);

        internal static string frmBĺoqueo_InterDataActiva => ResourceManager.GetString("frmBĺoqueo_InterDataActiva", Culture);

        internal static string frmBĺoqueo_Logging => ResourceManager.GetString("frmBĺoqueo_Logging", Culture);

        internal static string frmBĺoqueo_LogoutConfirm => ResourceManager.GetString("frmBĺoqueo_LogoutConfirm", Culture);

        internal static string frmBĺoqueo_LogoutTitle => ResourceManager.GetString("frmBĺoqueo_LogoutTitle", Culture);

        internal static string frmBĺoqueo_NoUserAccess => ResourceManager.GetString("frmBĺoqueo_NoUserAccess", Culture);

        internal static string frmBĺoqueo_NoUserTitle => ResourceManager.GetString("frmBĺoqueo_NoUserTitle", Culture);

        internal static string frmBĺoqueo_OfflineLimitTitle => ResourceManager.GetString("frmBĺoqueo_OfflineLimitTitle", Culture);

        internal static string frmBĺoqueo_OfflineMembership => ResourceManager.GetString("frmBĺoqueo_OfflineMembership", Culture);

        internal static string frmBĺoqueo_RegisterSuffix => ResourceManager.GetString("frmBĺoqueo_RegisterSuffix", Culture);

        internal static string frmBĺoqueo_SinRecargo => ResourceManager.GetString("frmBĺoqueo_SinRecargo", Culture);

        internal static string frmBĺoqueo_UsuarioLabel => ResourceManager.GetString("frmBĺoqueo_UsuarioLabel", Culture);

        internal static string frmBĺoqueo_VenceRecargo => ResourceManager.GetString("frmBĺoqueo_VenceRecargo", Culture);

        internal static string frmBĺoqueo_VigenciaInterdata => ResourceManager.GetString("frmBĺoqueo_VigenciaInterdata", Culture);

        internal static string frmBĺoqueo_btnIngresar => ResourceManager.GetString("frmBĺoqueo_btnIngresar", Culture);

        internal static string frmBĺoqueo_errorOpenLink => ResourceManager.GetString("frmBĺoqueo_errorOpenLink", Culture);

        internal static string frmBĺoqueo_statusOffline => ResourceManager.GetString("frmBĺoqueo_statusOffline", Culture);

        internal static string frmBĺoqueo_statusOnline => ResourceManager.GetString("frmBĺoqueo_statusOnline", Culture);
    }
}
