/*
 * Declares an asynchronous call that turns a string into bytes.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CaldaRio.App.Utils
{
    public interface IQRCode
    {
        Task<byte[]> Generate(string text);
    }
}
