/*
 * Lists eight languages by position, from Russian (0) to Portuguese (7).
 */
namespace Veltelix.Common
{
    public enum Language
    {
        Russian,
        English,
        Chinese,
        Japanese,
        French,
        German,
        Spanish,
        Portuguese
    }
}
