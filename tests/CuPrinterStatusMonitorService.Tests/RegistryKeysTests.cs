/*
 * Checks RegistryKeys against the registry. A first read creates a value with its default, a write
 * is read back, and a write with no earlier read is lost. It also covers deleting the service's
 * key tree and the mail key, whose password is stored AES-encrypted.
 */
using System.Reflection;
using Custom.CuPrinterStatusMonitorService;
using Microsoft.Win32;
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class RegistryKeysTests : ServiceTestBase
    {
        private readonly RegistryKeys keys = new RegistryKeys();

        [Fact]
        public void AFirstReadSeedsTheDefaultAndAWriteIsReadBack()
        {
            Assert.Equal(GenericConst.MINPOLLINGTIME, keys.RegistryKeysReadStatusPollingTime());
            // The seeded default is in the registry itself, not only returned.
            Assert.Equal(GenericConst.MINPOLLINGTIME, Registry.GetValue(ServiceKey, "Status Polling Time", null));

            keys.RegistryKeysWriteStatusPollingTime(2000);

            Assert.Equal(2000, keys.RegistryKeysReadStatusPollingTime());
        }

        [Fact]
        public void AMaskAboveIntMaxValueKeepsItsBits()
        {
            keys.RegistryKeysReadStatusFlag();

            // 0x80000001 is above int.MaxValue; the round trip must keep the top bit.
            keys.RegistryKeysWriteStatusFlag(0x80000001u);

            Assert.Equal(0x80000001u, keys.RegistryKeysReadStatusFlag());
        }

        [Fact]
        public void AWriteBeforeAnyReadIsLost()
        {
            keys.RegistryKeysWriteNotifications(1);

            // No read came first, so the write was not kept and the read gives the default.
            Assert.Equal(GenericConst.PROP_NOTIFICATIONS, keys.RegistryKeysReadNotifications());
        }

        [Fact]
        public void DeletingAKeyWithoutAChildNameRemovesTheKeyWithItsSubkeys()
        {
            keys.RegistryKeysReadEmailParams();

            // A null child name deletes the named key itself, with everything under it.
            Assert.True(RegistryKeys.DeleteKeyAndSubKeys(RegistryHive.LocalMachine, @"SOFTWARE\Custom\CuPrinterStatusMonitorService", null));

            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Custom\CuPrinterStatusMonitorService"));
        }

        [Fact]
        public void TheMailKeyIsSeededAndItsPasswordStoredEncrypted()
        {
            var seeded = keys.RegistryKeysReadEmailParams();
            Assert.Equal(seeded.SmtpServerDefault, Registry.GetValue(MailKey, "ServerName", null));
            Assert.Equal(new string[0], Registry.GetValue(MailKey, "Address To", null));

            // The key name is non-public, so reflection fetches it to encrypt the password as the
            // service does.
            string appKey = (string)typeof(RegistryKeys).GetField("APPKEYNAME", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string stored = GenericFunctions.EncryptStringAES("s3cret", appKey, GenericFunctions._saltRegistry);
            Assert.DoesNotContain("s3cret", stored);
            Registry.SetValue(MailKey, "CPassword", stored);
            Registry.SetValue(MailKey, "CUsername", "user");
            Registry.SetValue(MailKey, "ServerPort", 2525);

            var read = keys.RegistryKeysReadEmailParams();

            // Reading decrypts CPassword back to the plain text.
            Assert.Equal("s3cret", read.CredentialPassword);
            Assert.Equal("user", read.CredentialUsername);
            Assert.Equal(2525, read.ServerPort);
        }
    }
}
