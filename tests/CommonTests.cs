using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EdelUploader.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            string text = "<?xml version=\"1.0\"?>\n<Root><Content Hotel=\"Гостиница Ёлка\" Sum=\"1500.50\" Date=\"2026-12-14\" /></Root>";
            string encrypted = Common.Encrypt(text);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, Common.Decrypt(encrypted));
        }
    }
}
