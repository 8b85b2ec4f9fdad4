/*
 * Declares two immutable records: the fields of one violation-ticket print request, and a badge
 * layout of optional positions and sizes with a fully set default.
 */
using System;

namespace DymoBridge;

/// <summary>
/// PrintedAt is nullable, so a request can be built without a print time; the record itself fills
/// nothing in.
/// </summary>
public sealed record DymoViolationTicketPrintRequest(
    int MemberId,
    string MemberName,
    string FirstName,
    string LastName,
    string ViolationType,
    string Note,
    int Count,
    string ProfilePhotoDataUrl,
    string PrinterName,
    DateTimeOffset? PrintedAt
);

/// <summary>
/// Every position and size is nullable, so a layout can leave any element unset.
/// </summary>
public sealed record DymoBadgeLayout(
    int? ClassificationX,
    int? ClassificationY,
    int? LogoX,
    int? LogoY,
    int? LogoSize,
    int? PhotoX,
    int? PhotoY,
    int? PhotoSize,
    int? FirstNameY,
    int? LastNameY,
    int? NameX,
    int? NameY,
    int? NameSize,
    int? Extra1X,
    int? Extra1Y,
    int? Extra2X,
    int? Extra2Y,
    int? BarcodeX,
    int? BarcodeY,
    int? BarcodeSize,
    int? BarcodeHeight)
{
    /// <summary>
    /// Default sets all twenty-one members, so none of its values is null; it is built once and
    /// shared, and a with expression gives a changed copy without touching it.
    /// </summary>
    public static DymoBadgeLayout Default { get; } = new(
        ClassificationX: 50,
        ClassificationY: 3,
        LogoX: 72,
        LogoY: 4,
        LogoSize: 24,
        PhotoX: 50,
        PhotoY: 16,
        PhotoSize: 58,
        FirstNameY: 50,
        LastNameY: 63,
        NameX: 50,
        NameY: 55,
        NameSize: 100,
        Extra1X: 50,
        Extra1Y: 65,
        Extra2X: 50,
        Extra2Y: 70,
        BarcodeX: 50,
        BarcodeY: 78,
        BarcodeSize: 70,
        BarcodeHeight: 12
    );
}
