/*
 * Carries one list item's rating history, made up of voters, a comma-separated score string, a
 * count and an average, and moves it to another item. Read validates that the four fields describe
 * the same voters in the same order, MapVoters swaps each voter for a destination user and keeps
 * the scores, and CopyTo writes the result and checks it by reading it back. Each step returns or
 * checks a fully validated instance, and every failure throws with a shared message format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CysaFen.Core.Services;
using Microsoft.SharePoint.Client;

namespace CysaFen.Framework.Modernization.Publishing;

internal sealed class EnterpriseWikiRatings
{
    private static readonly string[] FieldNames = { "RatedBy", "Ratings", "RatingCount", "AverageRating" };

    internal FieldUserValue[] Voters { get; private set; }
    internal string Ratings { get; private set; }
    internal int[] Scores { get; private set; }
    internal int Count { get; private set; }
    internal double Average { get; private set; }

    /// <summary>
    /// True only when the layout metadata maps each of the four rating names to itself exactly once
    /// with no Functions; a null layout, metadata or field list gives false.
    /// </summary>
    internal static bool UsesSameNameMapping(PageLayout layout) => layout?.MetaData?.Field != null && FieldNames.All(name =>
        layout.MetaData.Field.Count(f => f.Name == name && f.TargetFieldName == name && string.IsNullOrEmpty(f.Functions)) == 1);

    internal static bool IsRatingField(string name) => FieldNames.Contains(name);

    /// <summary>
    /// The fields are fetched in one round trip only when at least one is absent from FieldValues;
    /// the dictionary overload then does all the validation.
    /// </summary>
    internal static EnterpriseWikiRatings Read(ListItem source)
    {
        if (FieldNames.Any(name => !source.FieldValues.ContainsKey(name)))
        {
            source.Context.Load(source, item => item["RatedBy"], item => item["Ratings"],
                item => item["RatingCount"], item => item["AverageRating"]);
            source.Context.ExecuteQueryRetry();
        }
        return Read(source.FieldValues);
    }

    internal static EnterpriseWikiRatings Read(IDictionary<string, object> fields)
    {
        // The message lists every missing name, not just the first.
        var missing = FieldNames.Where(name => !fields.ContainsKey(name)).ToArray();
        if (missing.Length != 0)
        {
            throw new InvalidOperationException("Enterprise Wiki rating history cannot be migrated because rating fields are missing or not loaded: " +
                string.Join(", ", missing) + ".");
        }

        var rawVoters = fields["RatedBy"];
        // A null RatedBy is accepted and treated as no voters; any other non-array value is
        // rejected.
        if (rawVoters != null && rawVoters is not FieldUserValue[])
        {
            throw InvalidHistory("RatedBy is not a multi-user value.");
        }
        var voters = (FieldUserValue[])rawVoters ?? Array.Empty<FieldUserValue>();
        var ratings = Convert.ToString(fields["Ratings"], System.Globalization.CultureInfo.InvariantCulture);
        // "4,5,3," splits into "4","5","3","" and the single trailing empty token is dropped; an
        // inner empty token, as in "4,,5", fails to parse and throws.
        var scoreTokens = string.IsNullOrWhiteSpace(ratings) ? Array.Empty<string>() : ratings.Trim().Split(',');
        if (scoreTokens.Length != 0 && scoreTokens[^1].Length == 0)
        {
            scoreTokens = scoreTokens.Take(scoreTokens.Length - 1).ToArray();
        }
        var scores = new int[scoreTokens.Length];
        for (var i = 0; i < scoreTokens.Length; i++)
        {
            // NumberStyles.Integer allows surrounding whitespace and a sign, so " 4" parses;
            // parsed values outside 1 to 5 are rejected.
            if (!int.TryParse(scoreTokens[i], System.Globalization.NumberStyles.Integer,
                              System.Globalization.CultureInfo.InvariantCulture, out scores[i]) ||
                scores[i] < 1 || scores[i] > 5)
            {
                throw InvalidHistory("Ratings must contain comma-separated scores from 1 through 5.");
            }
        }

        var count = ReadNumber(fields, "RatingCount");
        var average = ReadNumber(fields, "AverageRating");
        // Voter i is paired with score i, so the voter list, the score list and RatingCount must
        // have equal lengths, and every voter needs a positive, unique LookupId.
        if (count != scores.Length || voters.Length != scores.Length ||
            voters.Any(v => v == null || v.LookupId <= 0) ||
            voters.Select(v => v.LookupId).Distinct().Count() != voters.Length)
        {
            throw InvalidHistory("RatedBy, Ratings and RatingCount must describe the same uniquely identified voters, in order.");
        }

        // Example: scores 4,5,3 average to 4.0, so a stored 4.00005 passes and 4.001 throws; an
        // empty history needs an average of 0, and a null AverageRating also reads as 0.
        var calculatedAverage = scores.Length == 0 ? 0 : scores.Average();
        if (Math.Abs(average - calculatedAverage) > 0.0001)
        {
            throw InvalidHistory("AverageRating does not match the individual scores.");
        }
        // Count is taken from the score list, while Average keeps the stored value that has just
        // been checked.
        return new EnterpriseWikiRatings { Voters = voters.ToArray(), Ratings = ratings, Scores = scores, Count = scores.Length, Average = average };
    }

    /// <summary>
    /// Returns a new instance with each voter resolved in order and the scores unchanged, so the
    /// pairing is kept; a null result or two voters resolving to the same user, e.g. both mapping
    /// to LookupId 12, throws.
    /// </summary>
    internal EnterpriseWikiRatings MapVoters(Func<FieldUserValue, FieldUserValue> resolve)
    {
        var resolved = Voters.Select(resolve).ToArray();
        if (resolved.Any(v => v == null || v.LookupId <= 0) ||
            resolved.Select(v => v.LookupId).Distinct().Count() != resolved.Length)
        {
            throw InvalidHistory("Every voter must resolve to a distinct destination user; votes cannot be dropped or merged.");
        }
        return new EnterpriseWikiRatings { Voters = resolved, Ratings = Ratings, Scores = Scores, Count = Count, Average = Average };
    }

    internal void CopyTo(ListItem target)
    {
        // An empty voter list and an empty score string are written as null.
        target["RatedBy"] = Voters.Length == 0 ? null : Voters;
        target["Ratings"] = string.IsNullOrEmpty(Ratings) ? null : Ratings;
        target["RatingCount"] = Count;
        target["AverageRating"] = Average;
        // The save and the reload run in the same ExecuteQueryRetry round trip, so the values are
        // already stored when the readback check throws.
        target.SystemUpdate();
        target.Context.Load(target);
        target.Context.ExecuteQueryRetry();
        // The readback runs Read's full validation again, then compares voter IDs in order, the
        // scores, and the average within 0.0001.
        var read = Read(target.FieldValues);
        if (!read.Voters.Select(v => v.LookupId).SequenceEqual(Voters.Select(v => v.LookupId)) ||
            !read.Scores.SequenceEqual(Scores) || Math.Abs(read.Average - Average) > 0.0001)
        {
            throw InvalidHistory("Destination readback did not preserve the voter/score pairs.");
        }
    }

    private static double ReadNumber(IDictionary<string, object> fields, string name)
    {
        // A null value counts as 0; any other value is formatted with the invariant culture and
        // parsed back, and NaN or infinity is rejected.
        var value = fields[name];
        if (value == null)
        {
            return 0;
        }
        if (!double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
                             System.Globalization.NumberStyles.Float,
                             System.Globalization.CultureInfo.InvariantCulture, out var parsed) ||
            double.IsNaN(parsed) || double.IsInfinity(parsed))
        {
            throw InvalidHistory($"{name} is not a finite number.");
        }
        return parsed;
    }

    private static InvalidOperationException InvalidHistory(string reason) =>
        new($"Enterprise Wiki rating history cannot be migrated: {reason} Resolve incomplete or legacy Social-store history before retrying.");
}
