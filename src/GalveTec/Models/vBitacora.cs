namespace GalveTec.Models
{
    // Clase temporal para resolver referencias a vBitacora
    public class vBitacora
    {
        public static vBitacora Instance
        {
            get
            {
                // Created lazily on first access without a lock, so first use from two threads at
                // once may create two instances.
                if (_instance == null)
                    _instance = new vBitacora();

                return _instance;
            }
        }

        private static vBitacora? _instance;

        // Método estático para inicializar
        public static void Initialize()
        {
            // Replaces any existing instance, so references obtained earlier stop being the
            // current one.
            _instance = new vBitacora();
        }

        // Método para agregar entrada
        public void AgregarEntrada(string mensaje)
        {
            // Temporal: no hacer nada
        }

        // Método para limpiar
        public void LimpiarBitacora()
        {
            // Temporal: no hacer nada
        }
    }
}
