using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Bluetooth;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Vigila la conexión con el servicio InterData: la red del equipo y el estado de la API
    /// </summary>
    public class InterDataNetworkMonitor
    {
        private static readonly Lazy<InterDataNetworkMonitor> _instance = new(() => new InterDataNetworkMonitor());
        private System.Timers.Timer? _timerRevision;
        private bool _iniciado;

        public static InterDataNetworkMonitor Instance => _instance.Value;

        public bool IsOnline { get; private set; }

        /// <summary>
        /// Se lanza al cambiar el estado; el parámetro indica si hay que volver a verificar la sesión
        /// </summary>
        public event Func<bool, Task>? NetworkStatusChanged;

        private InterDataNetworkMonitor()
        {
        }

        /// <summary>
        /// Hace la primera comprobación y empieza a vigilar los cambios de red (cada minuto y al cambiar la red)
        /// </summary>
        public async Task StartAsync()
        {
            IsOnline = await ComprobarConexionAsync();

            if (_iniciado)
                return;
            _iniciado = true;

            NetworkChange.NetworkAvailabilityChanged += async (s, e) => await RevisarAsync();
            _timerRevision = new System.Timers.Timer(60 * 1000);
            _timerRevision.Elapsed += async (s, e) => await RevisarAsync();
            _timerRevision.Start();
        }

        private async Task RevisarAsync()
        {
            bool online = await ComprobarConexionAsync();
            if (online == IsOnline)
                return;

            IsOnline = online;
            try
            {
                // Al volver la conexión se fuerza la verificación de la sesión
                if (NetworkStatusChanged != null)
                    await NetworkStatusChanged.Invoke(online);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error estado de red: {ex.Message}");
            }
        }

        /// <summary>
        /// En línea es que el servicio InterData responde a su consulta de estado
        /// </summary>
        private static async Task<bool> ComprobarConexionAsync()
        {
            using var apiClient = new AuthApiClient();
            return await apiClient.CheckConnectivityAsync();
        }
    }
}
