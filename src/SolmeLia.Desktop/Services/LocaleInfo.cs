/*
 * Describes a language by code, native name and right-to-left flag.
 */
namespace SolmeLia.Desktop.Services;

public record LocaleInfo(string Code, string NativeName, bool IsRtl);
