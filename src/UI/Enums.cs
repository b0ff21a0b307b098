/*
 * Declares two plain enums: pill tone options and the five Section values.
 */
namespace DrariDor.UI;

public enum PillTone { Plain, Accent, Turq, Sale }

public enum Section { Home, Courses, Learning, Assistant, More }
