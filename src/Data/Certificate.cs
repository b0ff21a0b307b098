/*
 * Immutable value record grouping one certificate's number, names, specialization and statement.
 */
namespace DrariDor.Data;

public sealed record Certificate(string Number, string NameAr, string NameEn, string Specialization, string Statement);
