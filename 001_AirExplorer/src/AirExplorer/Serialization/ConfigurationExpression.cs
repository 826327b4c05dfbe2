/*
 * Pairs an integer size with a factory that builds a HashAlgorithm from a key byte array. The
 * constructor stores the size, then wraps the supplied factory so each key first goes through
 * FilterAttributeService.ResetParam with the size divided by eight.
 */
using AirExplorer.Services;
using System;
using System.Security.Cryptography;

namespace AirExplorer.Serialization
{
    public class ConfigurationExpression
    {
        private int eventExpression;
        private Func<byte[], HashAlgorithm> consumerExpression;

        public int PrintBridge()
        {
            return this.eventExpression;
        }

        private void InitBridge(int ident_high)
        {
            this.eventExpression = ident_high;
        }

        public Func<byte[], HashAlgorithm> RegisterBridge()
        {
            return this.consumerExpression;
        }

        private void SelectBridge(Func<byte[], HashAlgorithm> reference)
        {
            this.consumerExpression = reference;
        }

        public ConfigurationExpression(int length_spec, Func<byte[], HashAlgorithm> visitor)
        {
            this.InitBridge(length_spec);
            // The lambda reads PrintBridge when it is called, so a size of 256 passes 32. Integer
            // division drops remainders, so 12 passes 1.
            this.SelectBridge((System.Byte[] key) => visitor(FilterAttributeService.ResetParam(key, this.PrintBridge() / 8)));
        }
    }
}
