// Stand-in for the WPF Toolkit's AutoCompleteFilterPredicate (stubs/), which is not served: whether
// an item matches the text typed so far.
namespace System.Windows.Controls
{
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);
}
