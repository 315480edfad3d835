/// <summary>
/// Supported languages, named by upper-case two-letter ISO language codes.
/// </summary>
public enum LanguageCode
{
    EN,
    FR,
    DE,
    ES,
    IT,
    PT,
    RU,
    JA,
    KO,
    ZH
}
