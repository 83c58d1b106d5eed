/*
 * Plain data holders for a driver and a team. Each has an integer id and string properties that
 * start as empty strings rather than null, so they can be read before anything is assigned.
 */
namespace Bluetooth
{
    public class Driver
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Dorsal { get; set; } = string.Empty;
        public string Nacionalidad { get; set; } = string.Empty;
        public string FotoPath { get; set; } = string.Empty;
    }

    public class Team
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Pais { get; set; } = string.Empty;
        public string LogoPath { get; set; } = string.Empty;
    }
}
