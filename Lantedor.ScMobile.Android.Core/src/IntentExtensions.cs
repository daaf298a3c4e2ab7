/*
 * Reads and writes string intent extras keyed by IntentParameterType member names.
 * SetStringActivityResult and GetStringActivityResult use the same StringActivityResult key, so a
 * value set by the first is returned by the second.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Content;

    public static class IntentExtensions
    {
        public static string GetStringExtra(this Intent intent, IntentParameterType type)
        {
            return intent.GetCharSequenceExtra(type.ToString("g"));
        }

        public static Intent SetStringActivityResult(this Intent intent, string resultData)
        {
            return intent.PutExtra(IntentParameterType.StringActivityResult.ToString("g"), resultData);
        }

        public static string GetStringActivityResult(this Intent intent)
        {
            return intent.GetStringExtra(IntentParameterType.StringActivityResult);
        }
    }
}
