/*
 * Holds one duel participant: name, rating, running score, multiplier, mu and sigma, a dead flag
 * and the Photon property table; the constructor starts score at zero.
 */
using System.Collections;
using UnityEngine;

public class DuelPlayer {
    public string name;
    public int rating;
    public int score;
    public float multiplier = 0;
    public float mu;
    public float sigma;
    public ExitGames.Client.Photon.Hashtable hashTable;
    public bool isDead;
    public DuelPlayer(string name, int rating, float mu, float sigma, ExitGames.Client.Photon.Hashtable hashTable = null) {
        score = 0;
        this.name = name;
        this.rating = rating;
        this.hashTable = hashTable;
        this.mu = mu;
        this.sigma = sigma;
    }
}
