// Stand-in for the Moserware.Skills TrueSkill library: only what the game calls, written from the
// published TrueSkill two-team update formulas (Herbrich, Minka, Graepel).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Moserware.Skills {
    public class Rating {
        public double Mean { get; private set; }
        public double StandardDeviation { get; private set; }

        public Rating(double mean, double standardDeviation) {
            Mean = mean;
            StandardDeviation = standardDeviation;
        }
    }

    // Identity is the object itself (no Equals override), so two players built alike are two keys.
    public class Player {
        public object Id { get; private set; }
        public Rating Rating { get; private set; }

        // The second argument is taken as the game passes it and not used by the update.
        public Player(object id, double unused, Rating rating) {
            Id = id;
            Rating = rating;
        }
    }

    public class Team {
        public Player[] Players { get; private set; }

        public Team(Player player) {
            Players = new[] { player };
        }
    }

    public static class Teams {
        public static Team[] Concat(params Team[] teams) {
            return teams;
        }
    }

    public class GameInfo {
        public double Beta { get; private set; }
        public double DynamicsFactor { get; private set; }
        public double DrawProbability { get; private set; }

        // Players start at mean 25, sigma 25/3; beta is sigma/2, tau sigma/100, draws 10%.
        public static GameInfo DefaultGameInfo {
            get { return new GameInfo { Beta = 25.0 / 6, DynamicsFactor = 25.0 / 300, DrawProbability = 0.1 }; }
        }
    }

    static class Gaussian {
        public static double Pdf(double x) {
            return Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI);
        }

        public static double Cdf(double x) {
            return Erfc(-x / Math.Sqrt(2)) / 2;
        }

        // Newton's method on Cdf; the only use is the draw margin, near the middle.
        public static double InverseCdf(double p) {
            double x = 0;
            for (int i = 0; i < 100; i++) {
                double step = (Cdf(x) - p) / Pdf(x);
                x -= step;
                if (Math.Abs(step) < 1e-12)
                    break;
            }
            return x;
        }

        // Complementary error function, Chebyshev fit (Numerical Recipes), relative error < 1.2e-7.
        static double Erfc(double x) {
            double z = Math.Abs(x);
            double t = 1 / (1 + z / 2);
            double r = t * Math.Exp(-z * z - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418
                + t * (-0.18628806 + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587
                + t * (-0.82215223 + t * 0.17087277)))))))));
            return x >= 0 ? r : 2 - r;
        }
    }
}

namespace Moserware.Skills.TrueSkill {
    public class TwoTeamTrueSkillCalculator {
        // Ranks: lower is better, equal ranks are a draw.
        public IDictionary<Player, Rating> CalculateNewRatings(GameInfo gameInfo, IEnumerable<Team> teams, params int[] ranks) {
            Team[] both = teams.ToArray();
            bool draw = ranks[0] == ranks[1];
            Team winner = ranks[0] <= ranks[1] ? both[0] : both[1];
            Team loser = winner == both[0] ? both[1] : both[0];

            double tau2 = gameInfo.DynamicsFactor * gameInfo.DynamicsFactor;
            double beta2 = gameInfo.Beta * gameInfo.Beta;
            var players = winner.Players.Concat(loser.Players).ToArray();
            int n = players.Length;
            double c = Math.Sqrt(players.Sum(p => p.Rating.StandardDeviation * p.Rating.StandardDeviation + tau2) + n * beta2);
            double eps = Gaussian.InverseCdf((gameInfo.DrawProbability + 1) / 2) * Math.Sqrt(n) * gameInfo.Beta / c;
            double t = (winner.Players.Sum(p => p.Rating.Mean) - loser.Players.Sum(p => p.Rating.Mean)) / c;

            double v, w;
            if (draw) {
                double denominator = Gaussian.Cdf(eps - t) - Gaussian.Cdf(-eps - t);
                v = (Gaussian.Pdf(-eps - t) - Gaussian.Pdf(eps - t)) / denominator;
                w = v * v + ((eps - t) * Gaussian.Pdf(eps - t) + (eps + t) * Gaussian.Pdf(eps + t)) / denominator;
            }
            else {
                v = Gaussian.Pdf(t - eps) / Gaussian.Cdf(t - eps);
                w = v * (v + t - eps);
            }

            var result = new Dictionary<Player, Rating>();
            foreach (Player p in players) {
                double s2 = p.Rating.StandardDeviation * p.Rating.StandardDeviation + tau2;
                double sign = winner.Players.Contains(p) ? 1 : -1;
                result[p] = new Rating(p.Rating.Mean + sign * s2 / c * v, Math.Sqrt(s2 * (1 - s2 / (c * c) * w)));
            }
            return result;
        }
    }
}
