/*
 * Unit tests for Card's text helpers, Shared.GetExtraRulingsString and
 * UpdateResponse.DecodeResponse, run with no device or server.
 */
using System;
using System.Collections.Generic;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Network;
using Xunit;

namespace RulesTests
{
    public class SharedRulesTests
    {
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void CleanTurnsBreaksAndParagraphsIntoNewLines()
        {
            // A "<br>" becomes two newlines and a "<p>" becomes one, and a space right after
            // either tag is dropped. A Card with no rulings gives an empty string, not null.
            var card = new Card { CardText = "One<br> Two<br>Three<p> Four<p>Five" };
            Assert.Equal("One" + NL + NL + "Two" + NL + NL + "Three" + NL + "Four" + NL + "Five", card.CleanedCardText);
            Assert.Equal(string.Empty, new Card().CleanedCardRulings);
        }

        /// <summary>
        /// GetLastSet returns the text after the last space. Whitespace-only text, null, or a
        /// trailing space give an empty string.
        /// </summary>
        [Theory]
        [InlineData("LOB-001 SDY-006", "SDY-006")]
        [InlineData("LOB-001", "LOB-001")]
        [InlineData("  ", "")]
        [InlineData(null, "")]
        [InlineData("LOB-001 ", "")]
        public void GetLastSetTakesThePartAfterTheLastSpace(string number, string expected)
        {
            Assert.Equal(expected, new Card { CardNumber = number }.GetLastSet());
        }

        [Fact]
        public void ExtraRulingsKeepOnlyEntriesThatQuoteTheNameAndCutTheNumber()
        {
            // An entry is kept only if it contains the quoted name. "1. " is cut from the front,
            // but "3 no dot" has no dot and is left whole. Each kept entry starts with two
            // newlines and the card name in brackets.
            string rulings = "1. Ask \"Blue Dragon\" first.<br>2. Nothing here.<br>3 no dot \"Blue Dragon\"";
            string result = Shared.GetExtraRulingsString("\"Blue Dragon\"", "Red Knight", rulings, false);
            Assert.Equal(NL + NL + "[Red Knight]: Ask \"Blue Dragon\" first."
                + NL + NL + "[Red Knight]: 3 no dot \"Blue Dragon\"", result);
        }

        [Fact]
        public void YcsExtraRulingsCutAtTheFirstBracketAndAreMarked()
        {
            // In YCS mode, text up to the first "]" and the space after it is cut, and the tag
            // reads "YCS Ruling - " plus the name. The second entry is dropped because it does not
            // quote the name.
            string rulings = "[YCS 2014] Chain \"Blue Dragon\". Then stop.<br>[x] other";
            string result = Shared.GetExtraRulingsString("\"Blue Dragon\"", "Red Knight", rulings, true);
            Assert.Equal(NL + NL + "[YCS Ruling - Red Knight]: Chain \"Blue Dragon\". Then stop.", result);
        }

        [Fact]
        public void DecodeResponseReadsTheServiceNames()
        {
            // Keys follow the service's mixed casing. UpdatedColumns 4 and 16 decode to
            // CardColumn.SortName and CardColumn.Restricted.
            var response = UpdateResponse.DecodeResponse(
                "{\"success\":\"success\",\"latestUpdate\":7,\"Activate\":true,\"Updates\":{\"Updates\":[{\"UpdateId\":7,\"CardId\":3,\"UpdateType\":\"u\",\"UpdatedColumns\":[4,16],\"Restricted\":1}]}}");
            Assert.True(response.IsGoodResponse());
            Assert.True(response.Activate);
            Assert.Equal(7, response.LatestUpdate);
            Assert.Equal(string.Empty, response.GetErrorString());
            var update = Assert.Single(response.Updates.Updates);
            Assert.Equal(new List<CardColumn> { CardColumn.SortName, CardColumn.Restricted }, update.UpdatedColumns);
            Assert.Equal(1, update.Restricted);
        }

        [Fact]
        public void ErrorResponseIsNotGoodAndGivesItsMessage()
        {
            var response = UpdateResponse.DecodeResponse("{\"success\":\"error\",\"message\":\"Bad user\"}");
            Assert.False(response.IsGoodResponse());
            Assert.Equal("Bad user", response.GetErrorString());
            // Only a success value of "error" yields the message; any other non-success value
            // gives an empty string.
            Assert.Equal(string.Empty, UpdateResponse.DecodeResponse("{\"success\":\"other\",\"message\":\"x\"}").GetErrorString());
        }
    }
}
