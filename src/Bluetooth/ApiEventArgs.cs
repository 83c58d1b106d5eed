using System;

namespace Bluetooth;

/// <summary>
/// Argumentos del evento de estado de API.
/// </summary>
public class AppStatusEventArgs : EventArgs
{
    public string StatusText { get; set; } = string.Empty;
    public string StatusColor { get; set; } = string.Empty;
    /// <summary>
    /// Null means no remaining-days figure is available, as distinct from zero days.
    /// </summary>
    public int? DiasRestantes { get; set; }
    public string InterDataTipo { get; set; } = string.Empty;
    public bool IsOnline { get; set; }
    public bool IsInterDataActiva { get; set; }
}

/// <summary>
/// Argumentos del evento de conexión API.
/// </summary>
public class OnlineStatusEventArgs : EventArgs
{
    /// <summary>
    /// Carries the online state together with the text and colour to show for it, so listeners do
    /// not derive them.
    /// </summary>
    public bool IsOnline { get; set; }
    public string StatusText { get; set; } = string.Empty;
    public string StatusColor { get; set; } = string.Empty;
}

/// <summary>
/// Argumentos del evento de error de API.
/// </summary>
public class MessageEventArgs : EventArgs
{
    public string Mensaje { get; set; } = string.Empty;
}
