/*
 * Matches an OCR-read first name against a fixed list of common first names. Both sides are
 * normalized to uppercase letters and digits, and an exact match is simply title-cased. Otherwise
 * each candidate is scored position by position: a known look-alike pair costs 0.25 and any other
 * mismatch costs 1. The best candidate is used only if it passes both a score cap and a 0.8
 * confidence bar, and each replacement is logged on the returned result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ScanShellDataCorrector
{
    /// <summary>
    /// On a correction the entry is returned exactly as written here, so its casing becomes the
    /// corrected value.
    /// </summary>
    private static readonly string[] CommonFirstNames =
    [
        "Aaron", "Abigail", "Adam", "Alan", "Albert", "Alex", "Alexander", "Alexis", "Alice", "Alicia",
        "Amanda", "Amy", "Andrew", "Angela", "Anthony", "Ashley", "Barbara", "Benjamin", "Betty", "Brandon",
        "Brian", "Brittany", "Carol", "Charles", "Christopher", "Cynthia", "Daniel", "David", "Deborah", "Dennis",
        "Donald", "Donna", "Dorothy", "Edward", "Elizabeth", "Emily", "Eric", "Ethan", "Eugene", "Frank",
        "Gary", "George", "Gregory", "Hannah", "Harold", "Heather", "Helen", "Henry", "Jacob", "James",
        "Jane", "Janet", "Jason", "Jennifer", "Jeremy", "Jessica", "Joan", "John", "Jonathan", "Joseph",
        "Joshua", "Joyce", "Juan", "Judith", "Julie", "Justin", "Karen", "Kathleen", "Kenneth", "Kevin",
        "Kimberly", "Larry", "Laura", "Lauren", "Linda", "Lisa", "Madison", "Margaret", "Maria", "Mark",
        "Mary", "Matthew", "Melissa", "Michael", "Michelle", "Nancy", "Nicholas", "Nicole", "Noah", "Olivia",
        "Pamela", "Patricia", "Patrick", "Paul", "Rachel", "Raymond", "Rebecca", "Richard", "Robert", "Ronald",
        "Ryan", "Samantha", "Sandra", "Sarah", "Scott", "Sharon", "Stephanie", "Steven", "Susan", "Thomas",
        "Timothy", "Tyler", "Victoria", "Virginia", "Walter", "William"
    ];

    /// <summary>
    /// Only FirstName is checked, and the copy's Corrections list holds just this pass's entries,
    /// replacing any list on the input.
    /// </summary>
    public static ScanShellResult Correct(ScanShellResult result)
    {
        var corrections = new List<ScanShellCorrection>();
        var firstName = CorrectCommonName(result.FirstName, CommonFirstNames, "firstName", corrections);
        return result with { FirstName = firstName, Corrections = corrections };
    }

    private static string? CorrectCommonName(
        string? value,
        IReadOnlyList<string> candidates,
        string field,
        ICollection<ScanShellCorrection> corrections)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        var originalValue = value.Trim();
        var normalizedValue = NormalizeName(originalValue);
        // Values with fewer than three letters or digits are returned trimmed, without scoring.
        if (normalizedValue.Length < 3)
        {
            return originalValue;
        }

        // An exact match is not logged as a correction; for example " JOHN " becomes "John".
        if (candidates.Any(candidate => NormalizeName(candidate) == normalizedValue))
        {
            return ToTitleCase(originalValue);
        }

        // The 1.05 cap admits at most one plain mismatch or extra trailing character, or up to
        // four look-alike substitutions. Ties on score go to the name that sorts first.
        var match = candidates
            .Select(candidate => new
            {
                Candidate = candidate,
                Score = WeightedNameDifference(normalizedValue, NormalizeName(candidate))
            })
            .Where(match => match.Score <= 1.05)
            .OrderBy(match => match.Score)
            .ThenBy(match => match.Candidate)
            .FirstOrDefault();

        if (match is null)
        {
            // When no candidate qualifies, the input is returned as given, untrimmed.
            return value;
        }

        // Confidence is 1 minus the score divided by the longer length, rounded to two places. For
        // example, "J0HN" against "JOHN" scores 0.25 and gives 0.94, so it is corrected, while
        // "MARX" against "MARK" scores 1 and gives 0.75, so it is rejected.
        var confidence = Math.Round(
            Math.Max(0, 1 - (match.Score / Math.Max(normalizedValue.Length, match.Candidate.Length))),
            2);
        if (confidence < 0.8)
        {
            return value;
        }

        corrections.Add(new ScanShellCorrection(
            field,
            originalValue,
            match.Candidate,
            confidence,
            "Likely OCR character substitution in a common name."));
        return match.Candidate;
    }

    private static double WeightedNameDifference(string value, string candidate)
    {
        // Characters are compared at the same index, so a length difference only costs 1 when the
        // extra character is at the end.
        if (Math.Abs(value.Length - candidate.Length) > 1)
        {
            return double.MaxValue;
        }

        var score = 0.0;
        var length = Math.Max(value.Length, candidate.Length);
        for (var index = 0; index < length; index++)
        {
            if (index >= value.Length || index >= candidate.Length)
            {
                score += 1;
                continue;
            }

            if (value[index] != candidate[index])
            {
                score += LooksLikeOcrSubstitution(value[index], candidate[index]) ? 0.25 : 1;
            }
        }

        return score;
    }

    /// <summary>
    /// Every pair appears in both directions, so argument order does not matter.
    /// </summary>
    private static bool LooksLikeOcrSubstitution(char left, char right)
    {
        return (left, right) switch
        {
            ('0', 'O') or ('O', '0') or ('O', 'Q') or ('O', 'G') or ('Q', 'O') or ('G', 'O') => true,
            ('G', '6') or ('8', 'B') or ('B', '8') => true,
            ('1', 'I') or ('1', 'L') or ('I', '1') or ('L', '1') => true,
            ('5', 'S') or ('S', '5') or ('2', 'Z') or ('Z', '2') or ('6', 'G') => true,
            _ => false
        };
    }

    /// <summary>
    /// Digits are kept so that look-alikes such as '0' for 'O' can still be scored.
    /// </summary>
    private static string NormalizeName(string value)
    {
        return new string(value.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
    }

    private static string ToTitleCase(string value)
    {
        var lower = value.ToLowerInvariant().ToCharArray();
        if (lower.Length > 0)
        {
            lower[0] = char.ToUpperInvariant(lower[0]);
        }

        return new string(lower);
    }
}
