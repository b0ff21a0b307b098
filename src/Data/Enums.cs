/*
 * Declares two plain enums, one for languages and one listing site pages.
 */
namespace DrariDor.Data;

public enum Lang { Ar, En }

public enum SitePage
{
    Home, Instructors, Testimonials, Gallery, Library, Verify,
    About, Board, Partnership, Services, Contact, Privacy, Refund,
    LostPassword, BecomeInstructor,
}
