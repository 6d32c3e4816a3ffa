/*
 * Contract for converting list items to a target form and back.
 */
using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.Converters
{
    public interface IConverter
    {
        object Convert(object masterListItem);
        object ConvertBack(object targetListItem);
    }
}
