/*
 * Four ordered states from NoInstalado to Cumple, numbered zero to three in declaration order.
 */
using System.Management;
using System.Windows.Controls;
using System.Windows;
using GalveTec.Common;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Security.Cryptography;

namespace GalveTec.Helpers
{
    public enum BluetoothEstado
    {
        NoInstalado,
        Desactivado,
        VersionInsuficiente,
        Cumple
    }
}
