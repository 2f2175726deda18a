/*
 * Describes keyed text storage per Language, with lookups, iteration, copying, removal, and
 * per-language or full load and save.
 */
namespace Veltelix.Common
{
    using System;

    public interface ITextStorage<TKey, TValue>
    {
        TValue this[Language language, TKey key] { get; }
        /// <summary>
        /// The overloads without a Language mirror the ones with one, and TryGetValue reports
        /// success as a bool and hands the value out.
        /// </summary>
        TValue this[TKey key] { get; }

        bool TryGetValue(Language language, TKey key, out TValue value);
        bool TryGetValue(TKey key, out TValue value);
        void ForeachPair(Language language, Action<TKey, TValue> action);

        void Remove(TKey key);

        /// <summary>
        /// Load and LoadAll return a bool, while Save and SaveAll return nothing.
        /// </summary>
        bool Load(Language language);
        bool LoadAll();
        
        void Save(Language language);
        void SaveAll();

        void Copy(Language language, TKey srcKey, TKey dstKey);
        void Copy(TKey srcKey, TKey dstKey);
    }
}
