namespace Monitile.Core.Localization;

/// <summary>
/// Testi per l'utente. L'italiano è la lingua sorgente e nessun altro catalogo è incluso,
/// quindi T restituisce il testo che riceve.
/// </summary>
public static class Strings
{
    public static string T(string text) => text;
}
