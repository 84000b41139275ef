using System.Collections.Generic;
using UnityEngine;

public static class GenesisLines
{
    private static readonly Line[] lines = new Line[]
    {
        // arrival lines
    new Line("Genesis! GENESIS!!!", LType.Arrival, 10),
    new Line("Where are you, Genesis?!", LType.Arrival, 8),
    new Line("Quick! Someone find Genesis!", LType.Arrival, 9),
    new Line("Genesis is here somewhere!", LType.Arrival, 6),
    new Line("Don't let Genesis escape!", LType.Arrival, 10),
    new Line("MISSION UPDATE: GENESIS PRESENT. PET RESPONSIBLY.", LType.Arrival, 5),
    new Line("GENESIS IS IN THE BUILDING!", LType.Arrival, 10),
    new Line("Did you hear that?! That was definitely Genesis!", LType.Arrival, 4),
    new Line("Genesis has graced us with her presence.", LType.Arrival, 5),
    new Line("Scanning… Genesis signature confirmed. Approach with caution.", LType.Arrival, 8),
    new Line("GENESIS! I've detected lifeforms nearby… oh wait, that's her!", LType.Arrival, 6),
    new Line("Genesis spotted! Deploy petting protocol, but… gently.", LType.Arrival, 8),
    new Line("She's here… my sensors are overloading from her cuteness!", LType.Arrival, 5),
    new Line("Approach Genesis slowly. She may bite if over-stimulated.", LType.Arrival, 3),
    new Line("Genesis is within range. Pet to restore health… but moderation is key.", LType.Arrival, 2),
    new Line("Scan complete: Genesis is currently… judging.", LType.Arrival, 8),
    new Line("I would die for Genesis.", LType.Arrival, 4),
    new Line("My therapist said I need to stop talking about Genesis. My therapist was wrong.", LType.Arrival, 5),
    new Line("I love Genesis so much!", LType.Arrival, 9),
    new Line("I should support Genesis' creator at tips.example/catmaker", LType.Arrival, 2),
    new Line("First droid out of the truck gets to pet Genesis!", LType.Arrival, 7),
    new Line("Psta Psti Psta Come here Genesis!", LType.Arrival, 3),
    new Line("VALUABLE DETECTED: GENESIS. PET FOR BENEFITS, BUT CAUTION ADVISED.", LType.Arrival, 4),
    new Line("GENESIS IS ON SITE. HANDLE WITH CARE. OVERPETTING MAY RESULT IN DAMAGE.", LType.Arrival, 6),
    new Line("Do you think I could get her pawtograph?", LType.Arrival, 7),
    new Line("Genesis. Genesis. Wherefore art thou, Genesis?", LType.Arrival, 8),
    new Line("I bet my life-savings that I will find Genesis first!", LType.Arrival, 6),
    new Line("Wait. What was my line again?", LType.Arrival, 2),
    new Line("Genesis stared at a wall for 10 minutes. The wall blinked first.", LType.Arrival, 5),
    new Line("I came here to find Genesis and chew bubblegum, and i'm all out of bubblegum", LType.Arrival, 4),

    new Line("GENESIS HAS BREACHED CONTAINMENT!", LType.Arrival, 8),
    new Line("WHO LEFT THE DOOR OPEN FOR GENESIS?!", LType.Arrival, 3),
    new Line("I REPEAT, GENESIS IS LOOSE!", LType.Arrival, 7),
    new Line("THIS IS NOT A DRILL. GENESIS IS ACTIVE.", LType.Arrival, 5),
    new Line("Stay calm. Stay calm. It's just Genesis. We're fine. We're NOT fine.", LType.Arrival, 6),
    new Line("Genesis was last seen… everywhere at once.", LType.Arrival, 10),
    new Line("Genesis blinked. That means something. I just know it.", LType.Arrival, 2),
    new Line("This facility is no longer Genesis-proof.", LType.Arrival, 8),
    new Line("Genesis has been here the whole time.", LType.Arrival, 7),
    new Line("You don't find Genesis. Genesis finds you.", LType.Arrival, 6),
    new Line("Genesis has been spotted… no wait… false alarm… keep searching!", LType.Arrival, 5),
    new Line("All sensors indicate Genesis is in the vicinity!", LType.Arrival, 7),
    new Line("Genesis is unpredictable. Treat with respect and caution.", LType.Arrival, 6),
    new Line("Genesis is here. Sensors indicate high cuteness and moderate danger.", LType.Arrival, 9),
    new Line("Approach Genesis… slowly… slowly… maybe faster? Wait.", LType.Arrival, 4),
    new Line("All units, locate Genesis immediately!", LType.Arrival, 7),
    new Line("68 different lines and I had to say this one?", LType.Arrival, 1),
    new Line("Genesis' location is unconfirmed. Search pattern initiated.", LType.Arrival, 6),
    new Line("Do you hear that? That's definitely Genesis!", LType.Arrival, 9),
    new Line("Genesis is evaluating your threat level… or maybe your snack supply.", LType.Arrival, 6),
    new Line("GENESIS HAS BEEN SPOTTED! Initiate cautious approach.", LType.Arrival, 10),
    new Line("I for one welcome our Genesis overlord.", LType.Arrival, 8),
    new Line("Genesis could be anywhere… including above you!", LType.Arrival, 5),
    new Line("Genesis is near! Visual confirmation required!", LType.Arrival, 9),
    new Line("Containment failed the moment she arrived.", LType.Arrival, 7),
    new Line("Genesis has been located… mostly… probably… maybe.", LType.Arrival, 3),
    new Line("Genesis is not a cat. Genesis is an event.", LType.Arrival, 6),
    new Line("I heard a noise… Did she knock something over?..", LType.Arrival, 5),
    new Line("The prophecy is true. Genesis walks among us.", LType.Arrival, 8),
    new Line("Genesis presence detected. Do not panic… too much.", LType.Arrival, 8),

        // warnings
   
    new Line("Please don't bite me this time...", LType.Warning, 8),
    new Line("I just want to pet her, that's all I ask.", LType.Warning, 8),
    new Line("Warning: Genesis may heal or harm depending on petting intensity.", LType.Warning, 8),
    new Line("Genesis appears to be in a playful mood… but that can change instantly.", LType.Warning, 6),
    new Line("Her presence heals… her wrath hurts. Proceed carefully.", LType.Warning, 5),
    new Line("Activating Healing protocol via Genesis interaction… but monitor her mood!", LType.Warning, 10),
    new Line("Engage with Genesis to recover health… disengage if she hisses.", LType.Warning, 4),
    new Line("She meowed. That felt like a threat.", LType.Warning, 3),
    new Line("Her tail is swishing.", LType.Warning, 7),
    new Line("I think Genesis is getting annoyed.", LType.Warning, 9),
    new Line("Wait. How many pets were left?", LType.Warning, 2),
    new Line("Hello Mr. Enemy, I'm over here!", LType.Warning, 1),
    new Line("She's staring at me. She's DEFINITELY staring at me.", LType.Warning, 4),
    new Line("That's the look. You know the look.", LType.Warning, 7),
    new Line("Genesis' ears just went flat. That's bad. That's very bad.", LType.Warning, 6),
    new Line("I may have miscounted the pets.", LType.Warning, 4),
    new Line("Her patience has a limit. I think we're close.", LType.Warning, 8),
    new Line("Okay. Okay. Last one. Easy. Don't blow it.", LType.Warning, 9),
    new Line("She just flicked her tail. Abort? Don't abort?", LType.Warning, 7),
    new Line("Tread lightly. Genesis is… considering her options.", LType.Warning, 5),
    new Line("I think she's been tolerating us, not enjoying us.", LType.Warning, 6),
    new Line("Last pet, guys.", LType.Warning, 2),
    new Line("One more and I think she snaps.", LType.Warning, 5),
    new Line("She's giving me the slow blink. That means love. Right? ...Right?", LType.Warning, 4),
    new Line("Her pupils just went huge. Run or stay? Run or stay?", LType.Warning, 6),
    new Line("Genesis has entered threat assessment mode.", LType.Warning, 8),
    new Line("I can feel her judging me from across the room.", LType.Warning, 8),
    new Line("She just knocked something over on purpose. Message received.", LType.Warning, 4),
    new Line("That was the warning meow. I know the warning meow.", LType.Warning, 7),
    new Line("Her tail is puffed up. We messed up.", LType.Warning, 8),
    };

    public enum LType { Arrival, Warning }

    private struct Line
    {
        public string text;
        public LType type;
        public int weight;
        public Line(string t, LType ty, int w) { text = t; type = ty; weight = w; }
    }

    public static string GetRandomLine(LType type)
    {
        List<string> pool = new List<string>();
        foreach (var l in lines)
            if (l.type == type)
                for (int i = 0; i < l.weight; i++)
                    pool.Add(l.text);
        if (pool.Count == 0) return "GENESIS DETECTED.";
        return pool[Random.Range(0, pool.Count)];
    }
}
