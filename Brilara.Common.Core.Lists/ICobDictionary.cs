/*
 * Adds key-value pair operations, key lookup and key positions to ICobList.
 */
namespace Brilara.Common.Core.Lists;

public interface ICobDictionary : ICobList {

    bool KeyExists(string key);

    void AddPair(string key, string value);

    void InsertPair(string key, string value, int index);

    int GetKeyIndex(string key);
}
