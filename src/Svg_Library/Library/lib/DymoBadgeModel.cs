/*
 * Declares immutable records that carry everything needed to print one member's badge: identity,
 * display text, images as strings, printer and layout choices, and extra label-value fields.
 */
using System;
using System.Collections.Generic;
using DymoBridge;

/// <summary>
/// The Include flags and PrintedAt are nullable, so each can be left unset as distinct from an
/// explicit value.
/// </summary>
public sealed record DymoBadgePrintRequest(
    int MemberId,
    string FirstName,
    string LastName,
    string Status,
    string Classification,
    string ProfilePhotoDataUrl,
    string PrinterName,
    string Orientation,
    string BackgroundColor,
    string StaticText,
    string LogoDataUrl,
    bool? IncludeClassification,
    bool? IncludeProfilePhoto,
    bool? IncludeFirstName,
    bool? IncludeLastName,
    bool? IncludeName,
    bool? IncludeBarcode,
    string BarcodeType,
    IReadOnlyList<DymoBadgeExtraField> ExtraFields,
    DymoBadgeLayout Layout,
    string TenantId,
    string StationId,
    DateTimeOffset? PrintedAt);

/// <summary>
/// One extra label and value pair listed in ExtraFields.
/// </summary>
public sealed record DymoBadgeExtraField(string Label, string Value);
