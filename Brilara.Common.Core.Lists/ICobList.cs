/*
 * Common list contract: loading from and saving to files, optionally with an Encoding, clearing,
 * and deleting by index.
 */
using System.Text;

namespace Brilara.Common.Core.Lists;

public interface ICobList {
    void LoadFromFile(string fileName);

    void LoadFromFile(string fileName, Encoding encoding);

    void SaveToFile(string fileName);

    void SaveToFile(string fileName, Encoding encoding);

    void Clear();

    void Delete(int index);
}
