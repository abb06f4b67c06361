VAR invisible = false
A crooked tower leans over the rooftops.
Its door is boarded shut.
A gull lifts off the roof, and the tower fades into the fog.
~ invisible = true
-> END
