/*
 * Pairs Fare's random generator for a pattern with a count of the strings that the pattern
 * matches. CalculateVariations strips the leading ^ and trailing $ anchors and builds an
 * automaton. It then counts accepted paths depth-first, memoizing each state's total. A state met
 * again on the current path means a loop, so the count is reported as ulong.MaxValue.
 */
using System;
using System.Collections.Generic;
using Fare;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
    /// <summary>Fare's Xeger (a random string matching the pattern) plus the count of strings the pattern allows.</summary>
    public class XegerVariationCount
    {
        private readonly Xeger _xeger;
        private readonly string _regex;

        public XegerVariationCount(string regex, Random random)
        {
            _xeger = new Xeger(regex, random);
            _regex = regex;
        }

        public string Generate() => _xeger.Generate();

        /// <summary>The number of strings the pattern matches; ulong.MaxValue when unbounded or past ulong.</summary>
        public ulong CalculateVariations()
        {
            var automaton = new RegExp(_regex.TrimStart('^').TrimEnd('$'), RegExpSyntaxOptions.All).ToAutomaton();
            // Determinizing first gives each string a single path, so no string is counted twice.
            automaton.Determinize();
            return Count(automaton.Initial, new Dictionary<State, ulong>(), new HashSet<State>());
        }

        private static ulong Count(State state, Dictionary<State, ulong> counted, HashSet<State> path)
        {
            if (counted.TryGetValue(state, out var known)) return known;
            if (!path.Add(state)) return ulong.MaxValue;
            ulong total = state.Accept ? 1UL : 0UL;
            foreach (var transition in state.Transitions)
            {
                var next = Count(transition.To, counted, path);
                // A transition covers a character range, so it adds the range width times the
                // strings from its target; for example, [0-9] followed by an accepting state gives
                // 10 × 1 = 10.
                var chars = (ulong)(transition.Max - transition.Min + 1);
                // The total saturates at ulong.MaxValue instead of wrapping when chars × next
                // would exceed what is left.
                total = next > 0 && chars > (ulong.MaxValue - total) / next ? ulong.MaxValue : total + chars * next;
            }
            path.Remove(state);
            counted[state] = total;
            return total;
        }
    }
}
