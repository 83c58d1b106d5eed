/*
 * Plain data record for one requirement: its name, whether it is configured, whether it is met,
 * and when that was detected.
 */
using System;
using System.Text.Json;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Net.Http;
namespace Bluetooth
{
    public class RequirementStatus
    {
        public string Nombre { get; set; } = string.Empty;
        public bool EstaConfigurado { get; set; } = false;
        public bool EstaCumplido { get; set; } = false;
        /// <summary>
        /// Starts as DateTime.MinValue, so an unset detection time stays distinguishable from any
        /// real moment.
        /// </summary>
        public DateTime MomentoDeteccion { get; set; } = default;
    }
}
