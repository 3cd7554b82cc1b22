/*
 * Names the four text encodings a setting can choose for written files.
 */
namespace SMLogger.Classes
{
    public enum FileDataEncoding { UTF8, ASCII, UNICODE, WIN1251 }
}
