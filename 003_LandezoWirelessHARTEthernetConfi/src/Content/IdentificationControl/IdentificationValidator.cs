/*
 * WPF validation rule for an OPC Item Id entry. It rejects null or empty text and any text
 * containing a dot, a forward slash or a backslash. Unless the edited element is the gateway
 * itself, it also rejects a name reported as a duplicate within the gateway's elements.
 * ElementConfiguration and GatewayConfig need to be set before Validate runs.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using Landezo.WirelessHART_Ethernet_Configurator.Toolbox;

namespace Landezo.WirelessHART_Ethernet_Configurator.Content.IdentificationControl
{
    public class IdentificationValidator : ValidationRule
    {
        public ConfigElement ElementConfiguration { get; set; }
        public ConfigGateway GatewayConfig { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var errorMessage = String.Format("A valid OPC Item Id entry cannot be empty or contain '{0}', '{1}' or '{2}'", ".", "/", "\\");

            try
            {
                // A non-string value throws InvalidCastException here, which the catch below
                // reports; null passes the cast and fails the empty check.
                var correct = (String)value;
                if (String.IsNullOrEmpty(correct))
                {
                    return new ValidationResult(false, errorMessage);
                }
                if (correct.Contains(".") || correct.Contains("/") || correct.Contains("\\"))
                {
                    return new ValidationResult(false, errorMessage);
                }
                // The TreeItemId comparison skips the duplicate check when the entry being
                // validated belongs to the gateway.
                if (ElementConfiguration.TreeItemId != GatewayConfig.TreeItemId && ElementsHelper.IsDeviceDuplicate(value.ToString(), ElementConfiguration.TreeItemId, GatewayConfig.Elements))
                {
                    return new ValidationResult(false, "Duplicate Device");
                }
            }
            catch (Exception oEX)
            {
                // Any exception, including one from an unset ElementConfiguration or
                // GatewayConfig, becomes a failed result carrying its message.
                return new ValidationResult(false, "Illegal characters or " + oEX.Message);
            }
            return new ValidationResult(true, null);
        }
    }
}
