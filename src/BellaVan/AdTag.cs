/*
 * Parses an ad response JSON string into a small tree of plain objects. AdContent reads the
 * top-level fields and passes the nested "media", "endCard" and "backupAdEndCard" nodes to AdMedia
 * and AdEndCard, and AdEndCard passes "cta" on to AdEndCardCTA. All values are read once, in the
 * constructors, through SimpleJSON's Value, AsInt and AsBool accessors, and the properties stay
 * settable afterwards.
 */
using SimpleJSON;

namespace BellaVan {
    public class AdContent {
        public AdContent(string str) {
            JSONNode jJsonNode = JSON.Parse(str);

            // Matching is exact and case-sensitive, so any other string maps to Unsupported, which
            // VRAd does not play.
            switch (jJsonNode["type"].Value) {
                case "direct":
                    type = AdImpressionType.Direct;
                    break;

                case "bellavan":
                    type = AdImpressionType.BellavanAdNetwork;
                    break;

                case "passback":
                    type = AdImpressionType.Passback;
                    break;

                default:
                    type = AdImpressionType.Unsupported;
                    break;
            }

            media = new AdMedia(jJsonNode["media"]);
            // VRAd treats a backupAdId of zero as "no backup ad", and a media contentId of zero in
            // the same way.
            backupAdId = jJsonNode["backupAdId"].AsInt;
            skippable = jJsonNode["skippable"].AsBool;
            backupAdSkippable = jJsonNode["backupAdSkippable"].AsBool;
            skipTime = jJsonNode["skipTime"].AsInt;
            backupAdSkipTime = jJsonNode["backupAdSkipTime"].AsInt;

            // When the node compares equal to null, endCard is left null, so anything that reads
            // it later must allow for a missing end card.
            if (jJsonNode["endCard"] != null) {
                endCard = new AdEndCard(jJsonNode["endCard"]);
            }
            else {
                endCard = null;
            }

            if (jJsonNode["backupAdEndCard"] != null) {
                backupAdEndCard = new AdEndCard(jJsonNode["backupAdEndCard"]);
            }
            else {
                backupAdEndCard = null;
            }
        }
        
        public AdImpressionType type { get; set; }
        public AdMedia media { get; set; }
        public int backupAdId { get; set; }
        public bool skippable { get; set; }
        public bool backupAdSkippable { get; set; }
        public int skipTime { get; set; }
        public int backupAdSkipTime { get; set; }
        public AdEndCard endCard { get; set; }
        public AdEndCard backupAdEndCard { get; set; }
    }

    public class AdEndCard {
        public AdEndCard(JSONNode jNode) {
            img = jNode["img"].Value;
            notificationText = jNode["notificationText"].Value;
            cta = new AdEndCardCTA(jNode["cta"]);
        }

        public string img { get; set; }
        public string notificationText { get; set; }
        public AdEndCardCTA cta { get; set; }
    }

    public class AdEndCardCTA {
        public AdEndCardCTA(JSONNode jNode) {
            text = jNode["text"].Value;
            action = jNode["action"].Value;
        }

        public string text { get; set; }
        public string action { get; set; }
    }

    public class AdMedia {
        public AdMedia(JSONNode jNode) {
            url = jNode["url"].Value;
            contentId = jNode["contentId"].AsInt;
            source = jNode["source"].Value;
        }

        public string url { get; set; }
        public int contentId { get; set; }
        public string source { get; set; }
    }
}
