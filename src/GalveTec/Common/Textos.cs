namespace GalveTec.Common
{
    /// <summary>
    /// Textos fijos de la ventana de listado de pilotos y escuderías (PlantillaListado).
    /// </summary>
    public static class Textos
    {
        public const string CadenaVacia = "";
        public const string PilotosMin = "pilotos";
        public const string EscuderiasMin = "escuderias";
        public const string PilotoMin = "Piloto";
        public const string EscuderiaMin = "Escudería";
        public const string PilotoNuevo = "Piloto nuevo";
        public const string EscuderiaNuevo = "Escudería nueva";
        public const string NacionalidadPiloto = "Nacionalidad";
        public const string PaisEscuderia = "País";
        public const string NacionalidadPorDefecto = "ES";
        public const string PaisPorDefecto = "ES";
        public const string NumeroPorDefecto = "0";
        public const string DorsalMaximo999 = "999";
        // The gallery names its default entry with this text, as the handsets window reads it
        public static string RutaPorDefecto => Localization.StringTable.CachedString242();
        public const string ConfigurarImagenTextoInicio = "Configurar imagen: ";
        public const string RestaurarTitulo = "Eliminar ";
        public const string FormatoContador = "Total: {0}   Mostrados: {1}";
        public const string AdvertenciaEditarEnCoche = "El {0} \"{1}\" está asignado a un coche. ¿Desea eliminarlo igualmente?";
        public const string TooltipEliminar = "Eliminar";
        public const string AvisoPilotoAsociado = "No se puede eliminar: el piloto está asignado a un coche.";
        public const string AvisoEscuderiaAsociada = "No se puede eliminar: la escudería está asignada a un coche.";
        public const string OperacionNoPermitida = "Operación no permitida";
        public const string ErrorTitulo = "Error";
        public const string ErrorEntradaTitulo = "Entrada no válida";
        public const string ErrorRangoDorsal = "El dorsal debe ser un número entre 0 y 999.";
        public const string NoPuedeEstarVacio = "El nombre no puede estar vacío.";
        public const string ErrorSeleccionarUnElemento = "Seleccione un elemento.";
        public const string ErrorCargarDatos = "Error al cargar los datos: ";
        public const string ErrorGuardarDatos = "Error al guardar los datos: ";
        public const string ErrorCrearNuevo = "Error al crear el elemento: ";
    }
}
