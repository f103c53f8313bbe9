/*
 * Runs a four-motor EV3 robot in a loop that repeats while done is "False". Each pass resets the
 * map position to the centre tile and reads front, right and left distance, temperature and camera
 * counts by swinging a sensor head on an I2C motor. It then reads the colour sensor, creeps
 * forward, handles a sensed target by dropping pellets, and picks a move by following the left or
 * right wall. All state lives in static Primitive fields: callers set inputs such as neg,
 * basespeed, m1speed, m1seconds or hexvalue before a call and read outputs such as targetdist or
 * decvalue after it. A click containing E pauses or resumes, and each pause swaps the followed
 * wall side.
 */
using Microsoft.SmallBasic.Library;
using Microsoft.SmallBasic.Library.Internal;

//============ GLOBAL VARIABLES =================
internal sealed class _SmallBasicProgram
{
    /// <summary>
    /// Maps indexes 1 to 4 onto drive motor ports A to D. motormovesync, motormoveside, motorturn
    /// and fourmotorsbreak all walk it with i from 1 to 4 and choose each motor's sign by its
    /// letter.
    /// </summary>
    private static Primitive motorarray;
    private static Primitive movespeed;
    /// <summary>
    /// Power for the sensor-head motor m1 in every head swing; the sign given to m1speed picks the
    /// swing direction.
    /// </summary>
    private static Primitive sensorspeed;
    private static Primitive dropperspeed;
    private static Primitive droppertime;
    /// <summary>
    /// Target count in degrees on motor A's encoder for a side turn, 435 after setup. backmove and
    /// the black-tile turn in frontmove use twice this value.
    /// </summary>
    private static Primitive fixedturn;
    private static Primitive radius;
    private static Primitive distancefudge;
    private static Primitive circumference;
    private static Primitive degreedistance;
    /// <summary>
    /// Encoder degrees for one forward move; frontmove stops 50 degrees short of it.
    /// </summary>
    private static Primitive fixedmove;
    /// <summary>
    /// Distance limit: a front, right or left reading below it marks a wall in that direction.
    /// </summary>
    private static Primitive maxdist1;
    private static Primitive tempvariance;
    private static Primitive basespeed;
    private static Primitive done;
    private static Primitive drive;
    private static Primitive distside;
    private static Primitive distfront;
    /// <summary>
    /// Running mean of the readings accepted as background temperature. victimoperation treats a
    /// direction at least 2.5 above it as warm.
    /// </summary>
    private static Primitive averagedirecttemp;
    private static Primitive leftdirecttemp;
    private static Primitive rightdirecttemp;
    private static Primitive frontdirecttemp;
    /// <summary>
    /// Number of readings folded into averagedirecttemp, used as the weight of the old mean when a
    /// new reading is added.
    /// </summary>
    private static Primitive wallcounter;
    /// <summary>
    /// Pellets left. droppermove is only called while this is above 0, and each call uses one.
    /// </summary>
    private static Primitive pelletcounter;
    /// <summary>
    /// Set by sensorgathering when the camera reported objects in a walled direction; victimcheck
    /// and the turn methods read it.
    /// </summary>
    private static Primitive isvictim;
    private static Primitive ldist;
    private static Primitive rdist;
    private static Primitive fdist;
    private static Primitive movedist;
    private static Primitive lowestdist;
    private static Primitive knowndistside;
    private static Primitive knowndistfront;
    private static Primitive lwall1;
    private static Primitive rwall1;
    private static Primitive fwall1;
    /// <summary>
    /// Distance from the latest sensorread, already reduced by 30; the precise turns watch it fall
    /// and rise.
    /// </summary>
    private static Primitive targetdist;
    private static Primitive targettemp;
    /// <summary>
    /// Object count from byte 0 of the camera reply in the latest sensorread.
    /// </summary>
    private static Primitive numobjects;
    /// <summary>
    /// Sign multiplier on basespeed in every drive helper: 1 keeps each motor's default sign and -1
    /// reverses all four. Callers set it before starting the motors.
    /// </summary>
    private static Primitive neg;
    private static Primitive northwall;
    private static Primitive southwall;
    private static Primitive eastwall;
    private static Primitive westwall;
    private static Primitive walltotal;
    private static Primitive victimtrue;
    private static Primitive timesvisited;
    private static Primitive wallhex;
    private static Primitive victimhex;
    private static Primitive truedegree;
    private static Primitive truebearing;
    private static Primitive truedirection;
    private static Primitive centerx;
    private static Primitive centery;
    /// <summary>
    /// Per-bearing index offset, North 0, East 1, South 2 and West -1, added to the base indexes of
    /// wallcalcarray so robot-relative walls become absolute wall bits.
    /// </summary>
    private static Primitive changewallcalc;
    private static Primitive valuewallcalcarray;
    private static Primitive differencewallcalc;
    /// <summary>
    /// Digit table for dectohex, read from position 1, so value d sits at position d + 1.
    /// </summary>
    private static Primitive hexstring;
    private static Primitive decstring;
    private static Primitive decvalue;
    /// <summary>
    /// Current map column and row. centerlocation resets them each pass, and every map helper
    /// indexes maparray with them.
    /// </summary>
    private static Primitive currentx;
    private static Primitive currenty;
    private static Primitive neglocation;
    private static Primitive north1tile;
    /// <summary>
    /// Rows 1 to 25 of the tile map. Inside a row, tile x uses three slots: x*3-2 holds the wall
    /// digit, x*3-1 the victim flag and x*3 the visit count.
    /// </summary>
    private static Primitive maparray;
    private static Primitive east1tile;
    private static Primitive south1tile;
    private static Primitive west1tile;
    private static Primitive minimumfrequency;
    /// <summary>
    /// After prioritycalculation, holds the three neighbour visit counts in ascending order;
    /// preferentialfollow matches them back to directions by value.
    /// </summary>
    private static Primitive movementpriority;
    private static Primitive tilefrequency;
    private static Primitive fronttilefrequency;
    private static Primitive righttilefrequency;
    private static Primitive lefttilefrequency;
    /// <summary>
    /// Entries 1 to 3 stand for front, right and left. preferentialfollow moves in a direction only
    /// when its entry is "True".
    /// </summary>
    private static Primitive movepossible;
    private static Primitive irport;
    private static Primitive iraddr;
    private static Primitive irreg;
    private static Primitive irwritebyte;
    private static Primitive irwritedata;
    private static Primitive irreadbyte;
    private static Primitive irreaddata;
    private static Primitive tofport;
    private static Primitive tofaddr;
    private static Primitive tofreg;
    private static Primitive tofwritebyte;
    private static Primitive tofwritedata;
    private static Primitive tofreadbyte;
    private static Primitive tofreaddata;
    private static Primitive camport;
    private static Primitive camaddr;
    private static Primitive camreg;
    private static Primitive camwritebyte;
    private static Primitive camwritedata;
    private static Primitive camreadbyte;
    private static Primitive camreaddata;
    private static Primitive i2cmotport;
    private static Primitive i2cmotaddr;
    private static Primitive i2cmotreg;
    private static Primitive i2cmotwritebyte;
    private static Primitive i2cmotwritedata;
    private static Primitive i2cmotreadbyte;
    private static Primitive i2cmotreaddata;
    private static Primitive m1rotations;
    private static Primitive m2rotations;
    private static Primitive mvoltage;
    /// <summary>
    /// Command byte that mwritecommand sends after register 0x41; m1stop, m2stop and the reset
    /// methods set it first.
    /// </summary>
    private static Primitive mcommand;
    private static Primitive m1rotate;
    private static Primitive m2rotate;
    private static Primitive m1speed;
    private static Primitive m2speed;
    private static Primitive m1seconds;
    private static Primitive m2seconds;
    private static Primitive m1brake;
    private static Primitive m2brake;
    private static Primitive m1ramp;
    private static Primitive m2ramp;
    private static Primitive m1wait;
    private static Primitive m2wait;
    private static Primitive m1status;
    private static Primitive m2status;
    private static Primitive m1statusbits;
    private static Primitive m2statusbits;
    private static Primitive m1statusstring;
    private static Primitive m2statusstring;
    /// <summary>
    /// Scratch copy of m1rotate or m2rotate, used up while m1start or m2start packs bytes 1 to 4.
    /// </summary>
    private static Primitive mrotate;
    private static Primitive mstatus;
    private static Primitive bits;
    private static Primitive red;
    private static Primitive green;
    private static Primitive blue;
    private static Primitive blackread;
    private static Primitive whiteread;
    /// <summary>
    /// Per-channel ceiling for colour normalisation. colorread raises it only for readings inside
    /// silverdif times its current value.
    /// </summary>
    private static Primitive maxread;
    private static Primitive rgbnorm;
    private static Primitive normreading;
    private static Primitive silverdif;
    private static Primitive blacknorm;
    private static Primitive blackcounter;
    private static Primitive startcounter;
    /// <summary>
    /// Set by colorread to "True" when all three normalised channels are under blacknorm; frontmove
    /// reads it.
    /// </summary>
    private static Primitive blacktile;
    private static Primitive read;
    /// <summary>
    /// Shared loop index. motormovesync, colorread, locationmapping and others reset and advance
    /// it, so a loop on i that calls one of them finds i changed on return. preferentialfollow
    /// leaves its loop right after such a call.
    /// </summary>
    private static Primitive i;
    private static Primitive colfactor;
    /// <summary>
    /// Per-channel floor for colour normalisation; colorread lowers it whenever a reading falls
    /// below it.
    /// </summary>
    private static Primitive minread;
    /// <summary>
    /// Exit flag for each phase of the precise turns.
    /// </summary>
    private static Primitive finished;
    /// <summary>
    /// Encoder degrees for an adjustment move: the distance divided by degreedistance.
    /// </summary>
    private static Primitive movedeg;
    /// <summary>
    /// Set to "True" by averagetempadjust when a reading lies above the window it accepts into the
    /// mean.
    /// </summary>
    private static Primitive heat;
    /// <summary>
    /// Sum of the camera object counts over the walled directions in one sensorgathering.
    /// </summary>
    private static Primitive objecttotal;
    /// <summary>
    /// Wall bit weights at indexes 0 to 6. Base indexes 1, 2 and 4 plus a changewallcalc offset
    /// from -1 to 2 always land inside this range.
    /// </summary>
    private static Primitive wallcalcarray;
    /// <summary>
    /// In wallcalculation, first the current tile's wall digit and then its decimal value.
    /// </summary>
    private static Primitive currentwalllayout;
    /// <summary>
    /// Input of hextodec and output of dectohex. hextodec leaves it holding only the units digit,
    /// so a caller must not reuse it afterwards.
    /// </summary>
    private static Primitive hexvalue;
    /// <summary>
    /// Remainder that wallcalculation splits into the 8, 4, 2 and 1 wall bits.
    /// </summary>
    private static Primitive wallcount;
    /// <summary>
    /// Tile one step along truebearing, or against it when neglocation is -1, as written by
    /// locationmapping.
    /// </summary>
    private static Primitive y;
    private static Primitive x;
    /// <summary>
    /// Exit flag of preferentialfollow's loop, set once a move has been made.
    /// </summary>
    private static Primitive leaveth;
    /// <summary>
    /// While "True", each pass senses and moves. An E click toggles it.
    /// </summary>
    private static Primitive running;
    /// <summary>
    /// Selects rightwallfollow when "True" and leftwallfollow otherwise; it is flipped at each
    /// pause.
    /// </summary>
    private static Primitive rightfollow;
    /// <summary>
    /// Button letters clicked since the previous GetClicks call.
    /// </summary>
    private static Primitive clicks;

    /// <summary>
    /// Sets up constants, colour bounds, the map rows and the wall weight table. It then runs the
    /// sense-and-move loop and stops the I2C motors once the loop ends.
    /// </summary>
    internal static void _Main()
    {
        SmallBasicApplication.BeginProgram();

        // STANDARD VALUES TO START OFF
        
        motorarray = Primitive.SetArrayValue("A", motorarray, 1);
        motorarray = Primitive.SetArrayValue("B", motorarray, 2);
        motorarray = Primitive.SetArrayValue("C", motorarray, 3);
        motorarray = Primitive.SetArrayValue("D", motorarray, 4);
        
        movespeed = 30; // movespeed is the speed base refers to when moving
        sensorspeed = 100; // sensorspeed is the speed base refers to when gathering data or slow movements
        dropperspeed = 20;
        //these commands are used to set the values for degree to distance mapping
        droppertime = 0.23;
        fixedturn = 480 - 45; // since wheel are on the border of the bot, wheels must be separated by some distance to exximate how much it turns
        radius = 30;
        distancefudge = 0 - 20;
        // With radius 30 the circumference is 60π, about 188.5, so degreedistance is about 0.5236
        // distance units per wheel degree.
        circumference = radius * 2 * Math.Pi;
        degreedistance = circumference / 360;
        // 300 / 0.5236 is about 573 degrees, and distancefudge of -20 brings fixedmove to about
        // 553. frontmove therefore stops near 503.
        fixedmove = 300 / degreedistance + distancefudge;
        //values for calculating walls
        maxdist1 = 165; // for comparing adjacent wakk
        tempvariance = 2.5; // for values that are within a certain window of the current mean 
        basespeed = movespeed;
        done = "False";
        drive = "True";
        distside = 0;
        distfront = 0;
        // The seed only acts as the first acceptance limit. averagetempadjust weights the old mean
        // by wallcounter, which is 0 here, so the first accepted reading at or below 21.5 replaces
        // 19 outright.
        averagedirecttemp = 19;
        leftdirecttemp = 0;
        rightdirecttemp = 0;
        frontdirecttemp = 0;
        wallcounter = 0;
        pelletcounter = 10;
        isvictim = "False";
        
        // to register walls better
        tempvariance = 10;
        ldist = 0;
        rdist = 0; 
        fdist = 0;
        movedist = 0;
        lowestdist = 0;
        // Target wall distances. radjustment and ladjustment move sideways toward knowndistside,
        // and fadjustment drives up to knowndistfront.
        knowndistside = 152;
        knowndistfront = 116;
        lwall1 = "True";
        rwall1 = "True"; // true and false represent whether there is a wall in that general direction
        fwall1 = "True";
        targetdist = 0;
        targettemp = 0; // values that detects distance and temperature that is being targetted
        numobjects = 0; // the cameras ability to detect numerous objects in the viscinity
        neg = 1; // used to determine whether its positive or negative?
        //calculating walls and mapping based on the walls and distances recorded 
        northwall = "False";
        southwall = "False";
        eastwall = "False";
        westwall = "True"; // true and false represent whether there is a wall in that general direction
        walltotal = 0;
        victimtrue = "False";
        timesvisited = 0;
        wallhex = 0; // hex form of the wall sensor finding
        victimhex = 0; // hex form of the victim sensor finding
        truedegree = 0;
        truebearing = "";
        // Bearing names at indexes 1 to 4, in the same order as changewallcalc. Loops compare them
        // with truebearing, which starts empty, so no entry matches until truebearing holds one of
        // these names.
        truedirection = Primitive.SetArrayValue("North", truedirection, 1);
        truedirection = Primitive.SetArrayValue("East", truedirection, 2);
        truedirection = Primitive.SetArrayValue("South", truedirection, 3);
        truedirection = Primitive.SetArrayValue("West", truedirection, 4);
        // Centre of the 25 by 25 map. centerlocation copies these into currentx and currenty at
        // the start of every pass.
        centerx = 13;
        centery = 13;
        changewallcalc = Primitive.SetArrayValue(0, changewallcalc, 1);
        changewallcalc = Primitive.SetArrayValue(1, changewallcalc, 2);
        changewallcalc = Primitive.SetArrayValue(2, changewallcalc, 3);
        changewallcalc = Primitive.SetArrayValue(-1, changewallcalc, 4);
        valuewallcalcarray = Primitive.SetArrayValue(1, valuewallcalcarray, 1);
        valuewallcalcarray = Primitive.SetArrayValue(2, valuewallcalcarray, 2);
        valuewallcalcarray = Primitive.SetArrayValue(4, valuewallcalcarray, 4);
        differencewallcalc = 0;
        hexstring = "0123456789ABCDEF";
        decstring = "0123456789";
        decvalue = 0;
        currentx = 0;
        currenty = 0;
        neglocation = 1;
        north1tile = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, 9), 7);
        east1tile = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), currentx + 1);
        south1tile = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty + 1), currentx);
        west1tile = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), currentx - 1);
        minimumfrequency = 0;
        // Starts with direction names; prioritycalculation overwrites these entries with visit
        // counts.
        movementpriority = Primitive.SetArrayValue("Front", movementpriority, 1);
        movementpriority = Primitive.SetArrayValue("Right", movementpriority, 2);
        movementpriority = Primitive.SetArrayValue("Left", movementpriority, 3);
        // Entries 1 to 3 hold the front, right and left counts in that order, which is the order
        // prioritycalculation assumes.
        tilefrequency = Primitive.SetArrayValue(fronttilefrequency, tilefrequency, 1);
        tilefrequency = Primitive.SetArrayValue(righttilefrequency, tilefrequency, 2);
        tilefrequency = Primitive.SetArrayValue(lefttilefrequency, tilefrequency, 3);
        movepossible = Primitive.SetArrayValue("", movepossible, 1); // represents whether there is a wall that will let the bot move at all, even if it is explored
        movepossible = Primitive.SetArrayValue("", movepossible, 2);
        movepossible = Primitive.SetArrayValue("", movepossible, 3);
        // ev3 connections to specific sensors and motors and their related ports and values
        irport = 1;
        iraddr = 21;
        irreg = 0x44;
        // One register byte plus no data bytes; m1start follows the same pattern as 1 + 8.
        irwritebyte = 1 + 0;
        irwritedata = SmallBasicEV3Extension.Vector.Init(irwritebyte, irreg);
        irreadbyte = 2;
        irreaddata = SmallBasicEV3Extension.Vector.Init(irreadbyte, 0);
        //
        tofport = 2;
        tofaddr = 0x1;
        tofreg = 0x42;
        tofwritebyte = 1 + 0;
        tofwritedata = SmallBasicEV3Extension.Vector.Init(tofwritebyte, tofreg);
        tofreadbyte = 2;
        tofreaddata = SmallBasicEV3Extension.Vector.Init(tofreadbyte, 0);
        //
        camport = 3;
        camaddr = 1;
        camreg = 0x42;
        camwritebyte = 1 + 0;
        camwritedata = SmallBasicEV3Extension.Vector.Init(camwritebyte, camreg);
        // The camera reply is a single byte, which sensorread stores as numobjects.
        camreadbyte = 1;
        camreaddata = SmallBasicEV3Extension.Vector.Init(camreadbyte, 0);
        //
        i2cmotport = 1; //port number to communicate is 1 
        i2cmotaddr = 3; //address of myMotor is 3
        i2cmotreg = 0x00; //register of myMotor is 0x00
        i2cmotwritebyte = 0; //write (0byte + 0byte), which is {i2c addr ,i2c reg}
        i2cmotwritedata = SmallBasicEV3Extension.Vector.Init(2, 0); //reset data is empty 0byte
        i2cmotreadbyte = 0; //read {i2c addr} 0byte
        i2cmotreaddata = SmallBasicEV3Extension.Vector.Init(2, 0); //{i2c ack} 0byte
        //
        m1rotations = 0;
        m2rotations = 0;
        mvoltage = 0;
        mcommand = 0;
        m1rotate = 0;
        m2rotate = 0;
        // m1 drives the sensor head at sensorspeed. m2 drives the dropper at -20, so every drop
        // turns it the same way.
        m1speed = sensorspeed;
        m2speed = 0 - dropperspeed;
        m1seconds = 0;
        m2seconds = 0.12;
        // Brake 1 makes m1stop and m2stop send 0x41 and 0x42 and adds 16 to the start flag byte;
        // ramp 1 adds 2.
        m1brake = 1;
        m2brake = 1;
        m1ramp = 1;
        m2ramp = 1;
        m1wait = 0;
        m2wait = 0;
        m1status = 0;
        m2status = 0;
        m1statusbits = SmallBasicEV3Extension.Vector.Init(8, 0);
        m2statusbits = SmallBasicEV3Extension.Vector.Init(8, 0);
        m1statusstring = "SRPCBOTL"; // the readings for this dc m motor
        m2statusstring = "SRPCBOTL";
        mrotate = 0;
        mstatus = 0;
        bits = 0;
        // reading the color ultrasonic sensor and setting its values
        red = 0;
        green = 1;
        blue = 2;
        blackread = SmallBasicEV3Extension.Vector.Init(3, 0);
        whiteread = SmallBasicEV3Extension.Vector.Init(3, 0);
        maxread = SmallBasicEV3Extension.Vector.Init(3, 0);
        rgbnorm = SmallBasicEV3Extension.Vector.Init(3, 0);
        normreading = SmallBasicEV3Extension.Vector.Init(3, 0);
        // colorread accepts a new maximum only below 1.2 times the current one, so with maxread
        // 180 a reading of 216 or more leaves it unchanged. blacknorm is the normalised level, out
        // of 100, below which a channel counts as dark.
        silverdif = 1.2;
        blacknorm = 8;
        blackcounter = 0;
        startcounter = 0;
        blacktile = "False";
        
        // Fixed white reference per channel; the two loops below derive every other colour bound
        // from it.
        whiteread = Primitive.SetArrayValue(180, whiteread, red);
        whiteread = Primitive.SetArrayValue(140, whiteread, green);
        whiteread = Primitive.SetArrayValue(190, whiteread, blue);

        SmallBasicEV3Extension.Sensor.SetMode(tofport, 0);
        SmallBasicEV3Extension.Sensor.SetMode(4, 4);

        read = SmallBasicEV3Extension.Sensor.ReadRaw(4, 3);

        // The black reference is white divided by 8: 22.5, 17.5 and 23.75.
        i = 0;
        while (Primitive.ConvertToBoolean((i <= 2)))
        {
            blackread = Primitive.SetArrayValue(Primitive.GetArrayValue(whiteread, i) / 8, blackread, i);
            i += 1;
        }

        // colfactor is max / black / 2, which is 4 for every channel because black is white / 8.
        // minread therefore starts at a quarter of white: 45, 35 and 47.5. Later colorread calls
        // widen these bounds.
        i = 0;
        while (Primitive.ConvertToBoolean((i <= 2)))
        {
            maxread = Primitive.SetArrayValue(Primitive.GetArrayValue(whiteread, i), maxread, i);
            colfactor = Primitive.SetArrayValue(Primitive.GetArrayValue(maxread, i) / Primitive.GetArrayValue(blackread, i) / 2, colfactor, i);
            minread = Primitive.SetArrayValue(Primitive.GetArrayValue(maxread, i) / Primitive.GetArrayValue(colfactor, i), minread, i);
            i += 1;
        }
        
        //setting up a map structure to record findings.
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 25)))
        {
            maparray = Primitive.SetArrayValue((Primitive)"000" * 25, maparray, i);
            i += 1;
        }
        //
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            // Entries 1 to 4 are 2^(i-1), giving 1, 2, 4, 8: the wall bits of North, East, South
            // and West. Entries 0, 5 and 6 then copy entries 4, 1 and 2 (8, 1, 2), so an index
            // shifted by -1 or +2 still reads a defined value.
            wallcalcarray = Primitive.SetArrayValue(Math.Power(2, i - 1), wallcalcarray, i);
            i += 1;
        }
        wallcalcarray = Primitive.SetArrayValue(Primitive.GetArrayValue(wallcalcarray, 0 + 4), wallcalcarray, 0);
        wallcalcarray = Primitive.SetArrayValue(Primitive.GetArrayValue(wallcalcarray, 5 - 4), wallcalcarray, 5);
        wallcalcarray = Primitive.SetArrayValue(Primitive.GetArrayValue(wallcalcarray, 6 - 4), wallcalcarray, 6);

        // The robot starts out running and following the left wall.
        running = "True";
        rightfollow = "False";
        while (Primitive.ConvertToBoolean((done == "False")))
        {
            // currentx and currenty return to 13 each pass, so map reads and writes during the
            // pass address the centre tile.
            centerlocation();
            if (Primitive.ConvertToBoolean((running == "True")))
            {
                // sensorgathering must run first because it sets the wall flags and isvictim that
                // victimcheck and the wall followers read. colorread then refreshes the colour
                // bounds before the creep.
                sensorgathering();

                colorread();

                // The creep resets motor A and runs all four motors through motormovesync until
                // A's count passes 50. neg is 1 here because every follow branch ends in
                // frontmove, directly or through a turn method, and frontmove leaves neg at 1.
                // With neg 1 motor A gets positive power, so its count rises.
                SmallBasicEV3Extension.Motor.ResetCount("A");
                motormovesync();
                while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") < 50)))
                {
                }
                fourmotorsbreak();

                victimcheck();
                if (Primitive.ConvertToBoolean((rightfollow == "True")))
                {
                    rightwallfollow();
                } else
                {
                    leftwallfollow();
                }

            }
            
            // One click containing E while running stops both I2C motors, pauses, and swaps
            // rightfollow, so resuming follows the other wall. A later E resumes.
            clicks = SmallBasicEV3Extension.Buttons.GetClicks();
            if (Primitive.ConvertToBoolean(Text.IsSubText(clicks, "E")))
            {
                if (Primitive.ConvertToBoolean((running == "True")))
                {
                    running = "False";
                    m1stop();
                    m2stop();
                    if (Primitive.ConvertToBoolean((rightfollow == "True")))
                    {
                        rightfollow = "False";
                    } else
                    {
                        rightfollow = "True";
                    }
                } else
                {
                    running = "True";
                    
                }
            }

        }
        // Reached only once done is no longer "False". The drive motors were braked after the last
        // move, and the I2C motors are stopped here.
        m1stop();
        m2stop();
        TextWindow.PauseIfVisible();
        SmallBasicApplication.EndProgram();
    }

    /// <summary>
    /// Marks a left wall when ldist is below maxdist1 (165): a reading of 150 gives "True", while
    /// 165 or more gives "False". The right and front checks apply the same rule to rdist and
    /// fdist.
    /// </summary>
    internal static void lwall1check()
    {
        if (Primitive.ConvertToBoolean((maxdist1 > ldist)))
        {
            lwall1 = "True";
        } else
        {
            lwall1 = "False";
        }
    }

    internal static void rwall1check()
    {
        if (Primitive.ConvertToBoolean((maxdist1 > rdist)))
        {
            rwall1 = "True";
        } else
        {
            rwall1 = "False";
        }
    }

    internal static void fwall1check()
    {
        if (Primitive.ConvertToBoolean((maxdist1 > fdist)))
        {
            fwall1 = "True";
        } else
        {
            fwall1 = "False";
        }
        
    }

    /// <summary>
    /// Acts on isvictim from the latest sensorgathering: it beeps, waits 500 ms, lets
    /// victimoperation decide on a drop, and sets victimtrue, which victimmapping writes into the
    /// map.
    /// </summary>
    internal static void victimcheck()
    {
        if (Primitive.ConvertToBoolean((isvictim == "True")))
        {
            SmallBasicEV3Extension.Speaker.Note(50, "C4", 500);
            Program.Delay(500);
            victimoperation();
            victimtrue = "True";
        }
    }

    /// <summary>
    /// Skips tiles whose victim slot, x*3-1 of row currenty, already holds 1. Otherwise it drops
    /// one pellet if the left, right or front temperature is at least 2.5 above averagedirecttemp.
    /// These are checked in that order, so a call drops at most once. With a mean of 20, a left
    /// reading of 22.5 triggers a drop. With no pellets left nothing happens, and with no warm side
    /// it plays A4.
    /// </summary>
    internal static void victimoperation()
    {
        if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), currentx * 3 - 1) != 1)))
        {
            if (Primitive.ConvertToBoolean((averagedirecttemp + 2.5 <= leftdirecttemp)))
            {
                if (Primitive.ConvertToBoolean((pelletcounter > 0)))
                {
                    droppermove();
                    pelletcounter -= 1;
                }

                
            } else if (Primitive.ConvertToBoolean((averagedirecttemp + 2.5 <= rightdirecttemp)))
            {
                if (Primitive.ConvertToBoolean((pelletcounter > 0)))
                {
                    droppermove();
                    pelletcounter -= 1;
                }

                
            } else if (Primitive.ConvertToBoolean((averagedirecttemp + 2.5 <= frontdirecttemp)))
            {
                if (Primitive.ConvertToBoolean((pelletcounter > 0)))
                {
                    droppermove();
                    pelletcounter -= 1;
                }

                
            }
            else
            {
                SmallBasicEV3Extension.Speaker.Note(50, "A4", 500);
            }
        }

    }

    /// <summary>
    /// Starts m2 with a 2-second timeout, cuts it after droppertime (230 ms) with m2stop, then
    /// waits 1 s before returning.
    /// </summary>
    internal static void droppermove()
    {
        m2seconds = 2;
        m2start();
        Program.Delay(droppertime * 1000);
        m2stop();
        Program.Delay(1000);
    }

    /// <summary>
    /// Starts all four drive motors at basespeed * neg with C and D negated: basespeed 30 and neg 1
    /// give A and B 30, C and D -30. It returns without waiting; callers poll motor A's count and
    /// then brake.
    /// </summary>
    internal static void motormovesync()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            if (Primitive.ConvertToBoolean(Primitive.op_Or((Primitive.GetArrayValue(motorarray, i) == "C"), (Primitive.GetArrayValue(motorarray, i) == "D"))))
            {
                SmallBasicEV3Extension.Motor.Start(Primitive.GetArrayValue(motorarray, i), 0 - basespeed * neg);
            }
            else
            {
                SmallBasicEV3Extension.Motor.Start(Primitive.GetArrayValue(motorarray, i), basespeed * neg);
            }
            i += 1;
        }
    }

    /// <summary>
    /// Same as motormovesync but with B and D negated instead; this is the pattern radjustment and
    /// ladjustment use to close a side gap.
    /// </summary>
    internal static void motormoveside()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            if (Primitive.ConvertToBoolean(Primitive.op_Or((Primitive.GetArrayValue(motorarray, i) == "B"), (Primitive.GetArrayValue(motorarray, i) == "D"))))
            {
                SmallBasicEV3Extension.Motor.Start(Primitive.GetArrayValue(motorarray, i), 0 - basespeed * neg);
            }
            else
            {
                SmallBasicEV3Extension.Motor.Start(Primitive.GetArrayValue(motorarray, i), basespeed * neg);
            }
            i += 1;
        }
        
    }

    /// <summary>
    /// Negates A and D. With neg 1 motor A gets negative power and its count falls; with neg -1 it
    /// rises. The turn methods wait on that sign.
    /// </summary>
    internal static void motorturn()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            if (Primitive.ConvertToBoolean(Primitive.op_Or((Primitive.GetArrayValue(motorarray, i) == "A"), (Primitive.GetArrayValue(motorarray, i) == "D"))))
            {
                SmallBasicEV3Extension.Motor.Start(Primitive.GetArrayValue(motorarray, i), 0 - basespeed * neg);
            }
            else
            {
                SmallBasicEV3Extension.Motor.Start(Primitive.GetArrayValue(motorarray, i), basespeed * neg);
            }
            i += 1;
        }
    }

    /// <summary>
    /// Stops each motor listed in motorarray with brake "True"; the wall followers call it after
    /// every move.
    /// </summary>
    internal static void fourmotorsbreak()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            SmallBasicEV3Extension.Motor.Stop(Primitive.GetArrayValue(motorarray, i), "True");
            i += 1;
        }
    }

    /// <summary>
    /// Drives until motor A passes fixedmove - 50 (about 503), or until a black tile is seen after
    /// more than 20 degrees, calling colorread on every poll. neg is 1 on return in either case.
    /// </summary>
    internal static void frontmove()
    {
        SmallBasicEV3Extension.Motor.ResetCount("A");
        neg = 1;
        motormovesync();
        drive = "True";
        colorread();
        while (Primitive.ConvertToBoolean((drive == "True")))
        {
            colorread(); 
            
            if (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") > fixedmove - 50)))
            {
                drive = "False";
            }
            
            if (Primitive.ConvertToBoolean((blacktile == "True")))
            {
                if (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") > 20)))
                {
                    drive = "False";
                    SmallBasicEV3Extension.Speaker.Note(20, "C4", 1000);
                }
            }
        }
        // On a black tile it reverses until the unreset count falls back to 0, where the move
        // began. It then resets the count and turns with neg 1 until the count is below -2 *
        // fixedturn (-870).
        if (Primitive.ConvertToBoolean((blacktile == "True")))
        {
            neg = 0 - 1;
            motormovesync();
            while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") > 0)))
            {
            }
            
            SmallBasicEV3Extension.Motor.ResetCount("A");
            neg = 1;
            motorturn();
            while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") >= 0 - 1 * (fixedturn * 2))))
            {
            }
            
        }
        fourmotorsbreak();
    }

    /// <summary>
    /// Turns right by counting motor A upward with neg -1. With a front wall and no sensed target,
    /// the coarse turn stops at fixedturn - 80 (355) and preciseturnr finishes it; otherwise it
    /// turns the full 435. Afterwards it brakes every port, swings the head back, sets basespeed to
    /// movespeed (the precise turn lowers it to 3), computes the next tile with locationmapping and
    /// runs frontmove.
    /// </summary>
    internal static void rightmove()
    {

        // m1 turns the sensor head left before the turn, and the head is turned back after it.
        // The 148 ms and 146 ms return pulses differ between directions.
        m1reset();
        m1speed = 0 - sensorspeed;
        m1seconds = 2;
        m1start();
        Program.Delay(1200);
        m1stop();
        // This timeout is for the return swing below, where m1speed is set back to sensorspeed.
        m1seconds = 1;

        SmallBasicEV3Extension.Motor.ResetCount("A");
        neg = 0 - 1;
        motorturn();
        if (Primitive.ConvertToBoolean(Primitive.op_And((fwall1 == "True"), (isvictim == "False"))))
        {
            while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") <= fixedturn - 80)))
            {
            }
            
            preciseturnr();
        } else
        {
            do
            {
                
            } while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") <= fixedturn)));
        }
        
        
        SmallBasicEV3Extension.Motor.Stop("ABCD", "True");
        m1speed = sensorspeed;
        m1start();
        Program.Delay(148);
        m1stop();
        basespeed = movespeed;
        locationmapping();
        frontmove();
    }

    /// <summary>
    /// Phase one keeps the coarse turn running and samples targetdist until a reading is no longer
    /// below the lowest; readings 200, 190, 185, 185 end it at the second 185. Phase two turns back
    /// with neg 1 at a tenth of movespeed (3). It keeps going while readings stay at or below the
    /// lowest and ends on the first rise. The motors are still running on return, so the caller
    /// must stop them.
    /// </summary>
    internal static void preciseturnr()
    {
        finished = "False";
        sensorread();
        lowestdist = targetdist;
        while (Primitive.ConvertToBoolean((finished == "False")))
        {
            sensorread();
            if (Primitive.ConvertToBoolean((targetdist < lowestdist)))
            {
                lowestdist = targetdist;
            }
            else
            {
                finished = "True";
            }
        }

        finished = "False";
        neg = 1;
        basespeed = 0.1 * movespeed;
        motorturn();
        sensorread();
        lowestdist = targetdist;
        while (Primitive.ConvertToBoolean((finished == "False")))
        {
            sensorread();
            if (Primitive.ConvertToBoolean((targetdist <= lowestdist)))
            {
                lowestdist = targetdist;
            }
            else
            {
                finished = "True";
            }
        }
    }

    /// <summary>
    /// Mirror of rightmove. The head swings with positive m1speed, and the turn runs with neg 1 so
    /// motor A's count falls. The limits are -(fixedturn - 80) = -355 on the precise path and -435
    /// otherwise. The head returns with negative m1speed for 146 ms.
    /// </summary>
    internal static void leftmove()
    {
        m1speed = sensorspeed;
        m1seconds = 2;
        m1start();
        Program.Delay(1200);
        m1stop();
        
        SmallBasicEV3Extension.Motor.ResetCount("A");
        neg = 1;
        motorturn();
        if (Primitive.ConvertToBoolean(Primitive.op_And((fwall1 == "True"), (isvictim == "False"))))
        {
            while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") >= 0 - 1 * (fixedturn - 80))))
            {
            }
            
            preciseturnl();
        } else
        {
            do
            {
                
            } while (Primitive.ConvertToBoolean((SmallBasicEV3Extension.Motor.GetCount("A") >= 0 - 1 * fixedturn)));
        }
        

        SmallBasicEV3Extension.Motor.Stop("ABCD", "True");

        m1speed = 0 - sensorspeed;
        m1seconds = 2;
        m1start();
        Program.Delay(146);
        m1stop();
        basespeed = movespeed;
        locationmapping();
        frontmove();
    }

    /// <summary>
    /// Same two phases as preciseturnr, except that the slow reverse uses neg -1.
    /// </summary>
    internal static void preciseturnl()
    {
        finished = "False";
        sensorread();
        lowestdist = targetdist;
        while (Primitive.ConvertToBoolean((finished == "False")))
        {
            sensorread();
            if (Primitive.ConvertToBoolean((targetdist < lowestdist)))
            {
                lowestdist = targetdist;
            }
            else
            {
                finished = "True";
            }
        }

        finished = "False";
        neg = 0 - 1;
        basespeed = 0.1 * movespeed;
        motorturn();
        sensorread();
        lowestdist = targetdist;
        while (Primitive.ConvertToBoolean((finished == "False")))
        {
            sensorread();
            if (Primitive.ConvertToBoolean((targetdist <= lowestdist)))
            {
                lowestdist = targetdist;
            }
            else
            {
                finished = "True";
            }
        }
    }

    /// <summary>
    /// Beeps, swings the head, then turns with neg -1 until motor A's count exceeds (fixedturn -
    /// 20) * 2 = 830 in size. It always refines with preciseturnb, because the followers choose a
    /// back move only with walls on all three sides. m1seconds stays at 2 from the first swing
    /// during the 147 ms return.
    /// </summary>
    internal static void backmove()
    {
        SmallBasicEV3Extension.Speaker.Note(100, "C4", 500);
        m1speed = 0 - sensorspeed;
        m1seconds = 2;
        m1start();
        Program.Delay(1200);
        m1stop();
        
        SmallBasicEV3Extension.Motor.ResetCount("A");
        neg = 0 - 1;
        motorturn();
        while (Primitive.ConvertToBoolean((Math.Abs(SmallBasicEV3Extension.Motor.GetCount("A")) <= (fixedturn - 20) * 2)))
        {
        }

        preciseturnb();
        SmallBasicEV3Extension.Motor.Stop("ABCD", "True");
        m1speed = sensorspeed;
        m1start();
        Program.Delay(147);
        m1stop();
        basespeed = movespeed;
        locationmapping();
        frontmove();
    }

    /// <summary>
    /// Same two phases as preciseturnr, with the slow reverse using neg 1.
    /// </summary>
    internal static void preciseturnb()
    {
        finished = "False";
        sensorread();
        lowestdist = targetdist;
        while (Primitive.ConvertToBoolean((finished == "False")))
        {
            sensorread();
            if (Primitive.ConvertToBoolean((targetdist < lowestdist)))
            {
                lowestdist = targetdist;
            }
            else
            {
                finished = "True";
            }
        }

        finished = "False";
        neg = 1;
        basespeed = 0.1 * movespeed;
        motorturn();
        sensorread();
        lowestdist = targetdist;
        while (Primitive.ConvertToBoolean((finished == "False")))
        {
            sensorread();
            if (Primitive.ConvertToBoolean((targetdist <= lowestdist)))
            {
                lowestdist = targetdist;
            }
            else
            {
                finished = "True";
            }
        }
    }

    /// <summary>
    /// Moves sideways by knowndistside - rdist. A gap of 0 or more sets neg -1, and a negative gap
    /// sets neg 1. With rdist 130 the gap is 22, about 42 encoder degrees. The loop polls |count|
    /// until it reaches movedeg, so a zero gap brakes at once.
    /// </summary>
    internal static void radjustment()
    {
        
        movedist = knowndistside - rdist;
        if (Primitive.ConvertToBoolean((Math.Abs(movedist) == movedist)))
        {
            neg = 0 - 1;
        } else
        {
            neg = 1;
        }
        SmallBasicEV3Extension.Motor.ResetCount("A");
        movedeg = Math.Abs(movedist) / degreedistance;
        motormoveside();
        while (Primitive.ConvertToBoolean((Math.Abs(SmallBasicEV3Extension.Motor.GetCount("A")) < movedeg)))
        {
        }

        fourmotorsbreak();
    }

    /// <summary>
    /// Works like radjustment on ldist, with a further 10 subtracted and the sign rule reversed:
    /// ldist 130 gives 12, about 23 degrees, with neg 1.
    /// </summary>
    internal static void ladjustment()
    {
        movedist = knowndistside - ldist - 10;
        
        if (Primitive.ConvertToBoolean((Math.Abs(movedist) == movedist)))
        {
            neg = 1;
        } else
        {
            neg = 0 - 1;
        }
        SmallBasicEV3Extension.Motor.ResetCount("A");
        movedeg = Math.Abs(movedist) / degreedistance;
        motormoveside();
        while (Primitive.ConvertToBoolean((Math.Abs(SmallBasicEV3Extension.Motor.GetCount("A")) < movedeg)))
        {
        }

        fourmotorsbreak();
    }

    internal static void fadjustment()
    {
        
        // The robot only moves forward to close a gap: by the distance beyond knowndistfront
        // (116), less 12 degrees of travel (about 6.3). When the wall is nearer than that, it only
        // sets neg and does not move.
        movedist = fdist - knowndistfront;
        // 12 * degreedistance is about 6.28. An fdist of 150 gives 34 - 6.28, about 27.7, which is
        // about 53 encoder degrees forward.
        movedist -= 12 * degreedistance;
        if (Primitive.ConvertToBoolean((Math.Abs(movedist) == movedist)))
        {
            neg = 1;
            SmallBasicEV3Extension.Motor.ResetCount("A");
            movedeg = Math.Abs(movedist) / degreedistance;
            motormovesync();
            while (Primitive.ConvertToBoolean((Math.Abs(SmallBasicEV3Extension.Motor.GetCount("A")) < movedeg)))
            {
            }

            fourmotorsbreak();
        } else
        {
            neg = 0 - 1;
        }
    }

    /// <summary>
    /// Writes two bytes, register 0x41 followed by mcommand, to the I2C motor controller and reads
    /// one byte back into i2cmotreaddata.
    /// </summary>
    internal static void mwritecommand()
    {
        i2cmotreg = 0x41;
        i2cmotwritebyte = 1 + 1;
        i2cmotwritedata = SmallBasicEV3Extension.Vector.Init(i2cmotwritebyte, i2cmotreg);
        i2cmotwritedata = Primitive.SetArrayValue(mcommand, i2cmotwritedata, 1);
        i2cmotreadbyte = 1;
        i2cmotreaddata = SmallBasicEV3Extension.Vector.Init(i2cmotreadbyte, 0);
        i2cmotreaddata = SmallBasicEV3Extension.Sensor.CommunicateI2C(i2cmotport, i2cmotaddr, i2cmotwritebyte, i2cmotreadbyte, i2cmotwritedata);
    }

    /// <summary>
    /// Builds a 9-byte write for register 0x42 and sends it, reading one byte back. Element 0 holds
    /// the register, 1 to 4 come from m1rotate, 5 is speed, 6 is seconds, 7 is zero and 8 holds
    /// flag bits. The caller sets m1speed and m1seconds first. With m1rotate at 0, which is not
    /// above 0, the else branch runs and writes 255 to bytes 1 to 4.
    /// </summary>
    internal static void m1start()
    {
        i2cmotreg = 0x42;
        i2cmotwritebyte = 1 + 8;
        i2cmotwritedata = SmallBasicEV3Extension.Vector.Init(i2cmotwritebyte, i2cmotreg);
        mrotate = m1rotate;
        if (Primitive.ConvertToBoolean((mrotate > 0)))
        {
            i2cmotwritedata = Primitive.SetArrayValue(Math.Floor(mrotate / (0x00ffffff + 1)), i2cmotwritedata, 4);
            mrotate -= Math.Floor(mrotate / (0x00ffffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(Math.Floor(mrotate / (0x0000ffff + 1)), i2cmotwritedata, 3);
            mrotate -= Math.Floor(mrotate / (0x0000ffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(Math.Floor(mrotate / (0x000000ff + 1)), i2cmotwritedata, 2);
            mrotate -= Math.Floor(mrotate / (0x000000ff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(mrotate, i2cmotwritedata, 1);
        } else
        {
            mrotate = 0 - mrotate;
            i2cmotwritedata = Primitive.SetArrayValue(255 - Math.Floor(mrotate / (0x00ffffff + 1)), i2cmotwritedata, 4);
            mrotate -= Math.Floor(mrotate / (0x00ffffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(255 - Math.Floor(mrotate / (0x0000ffff + 1)), i2cmotwritedata, 3);
            mrotate -= Math.Floor(mrotate / (0x0000ffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(255 - Math.Floor(mrotate / (0x000000ff + 1)), i2cmotwritedata, 2);
            mrotate -= Math.Floor(mrotate / (0x000000ff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(255 - mrotate, i2cmotwritedata, 1);
        }

        i2cmotwritedata = Primitive.SetArrayValue(m1speed, i2cmotwritedata, 5);
        i2cmotwritedata = Primitive.SetArrayValue(m1seconds, i2cmotwritedata, 6);
        i2cmotwritedata = Primitive.SetArrayValue(0, i2cmotwritedata, 7);
        i2cmotwritedata = Primitive.SetArrayValue(0, i2cmotwritedata, 8);
        // Byte 8 is built bit by bit: 1 and 4 always, 2 times ramp, 8 if a rotation is set, 16
        // times brake, 32 times (1 - brake), 64 if seconds are above 0, and 128 always. With brake
        // 1, ramp 1, rotate 0 and seconds 2, the result is 1 + 2 + 4 + 16 + 64 + 128 = 215.
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 1 * 1, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 2 * m1ramp, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 4 * 1, i2cmotwritedata, 8);
        if (Primitive.ConvertToBoolean((m1rotate != 0)))
        {
            i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 8 * 1, i2cmotwritedata, 8);
        }

        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 16 * m1brake, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 32 * (1 - m1brake), i2cmotwritedata, 8);
        if (Primitive.ConvertToBoolean((m1seconds > 0)))
        {
            i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 64 * 1, i2cmotwritedata, 8);
        }

        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 128 * 1, i2cmotwritedata, 8);
        i2cmotreadbyte = 1;
        i2cmotreaddata = SmallBasicEV3Extension.Vector.Init(i2cmotreadbyte, 0);
        i2cmotreaddata = SmallBasicEV3Extension.Sensor.CommunicateI2C(i2cmotport, i2cmotaddr, i2cmotwritebyte, i2cmotreadbyte, i2cmotwritedata);
    }

    /// <summary>
    /// Same packing as m1start, at register 0x4A with the m2 fields. For droppermove (speed -20, 2
    /// seconds, brake 1, ramp 1, rotate 0) the flag byte is again 215.
    /// </summary>
    internal static void m2start()
    {
        i2cmotreg = 0x4A;
        i2cmotwritebyte = 1 + 8;
        i2cmotwritedata = SmallBasicEV3Extension.Vector.Init(i2cmotwritebyte, i2cmotreg);
        mrotate = m2rotate;
        if (Primitive.ConvertToBoolean((mrotate > 0)))
        {
            i2cmotwritedata = Primitive.SetArrayValue(Math.Floor(mrotate / (0x00ffffff + 1)), i2cmotwritedata, 4);
            mrotate -= Math.Floor(mrotate / (0x00ffffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(Math.Floor(mrotate / (0x0000ffff + 1)), i2cmotwritedata, 3);
            mrotate -= Math.Floor(mrotate / (0x0000ffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(Math.Floor(mrotate / (0x000000ff + 1)), i2cmotwritedata, 2);
            mrotate -= Math.Floor(mrotate / (0x000000ff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(mrotate, i2cmotwritedata, 1);
        } else
        {
            mrotate = 0 - mrotate;
            i2cmotwritedata = Primitive.SetArrayValue(255 - Math.Floor(mrotate / (0x00ffffff + 1)), i2cmotwritedata, 4);
            mrotate -= Math.Floor(mrotate / (0x00ffffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(255 - Math.Floor(mrotate / (0x0000ffff + 1)), i2cmotwritedata, 3);
            mrotate -= Math.Floor(mrotate / (0x0000ffff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(255 - Math.Floor(mrotate / (0x000000ff + 1)), i2cmotwritedata, 2);
            mrotate -= Math.Floor(mrotate / (0x000000ff + 1));
            i2cmotwritedata = Primitive.SetArrayValue(255 - mrotate, i2cmotwritedata, 1);
        }

        i2cmotwritedata = Primitive.SetArrayValue(m2speed, i2cmotwritedata, 5);
        i2cmotwritedata = Primitive.SetArrayValue(m2seconds, i2cmotwritedata, 6);
        i2cmotwritedata = Primitive.SetArrayValue(0, i2cmotwritedata, 7);
        i2cmotwritedata = Primitive.SetArrayValue(0, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 1 * 1, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 2 * m2ramp, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 4 * 1, i2cmotwritedata, 8);
        if (Primitive.ConvertToBoolean((m2rotate != 0)))
        {
            i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 8 * 1, i2cmotwritedata, 8);
        }

        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 16 * m2brake, i2cmotwritedata, 8);
        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 32 * (1 - m2brake), i2cmotwritedata, 8);
        if (Primitive.ConvertToBoolean((m2seconds > 0)))
        {
            i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 64 * 1, i2cmotwritedata, 8);
        }

        i2cmotwritedata = Primitive.SetArrayValue(Primitive.GetArrayValue(i2cmotwritedata, 8) + 128 * 1, i2cmotwritedata, 8);
        i2cmotreadbyte = 1;
        i2cmotreaddata = SmallBasicEV3Extension.Vector.Init(i2cmotreadbyte, 0);
        i2cmotreaddata = SmallBasicEV3Extension.Sensor.CommunicateI2C(i2cmotport, i2cmotaddr, i2cmotwritebyte, i2cmotreadbyte, i2cmotwritedata);
    }

    /// <summary>
    /// Sends 0x61 through mwritecommand when m1brake is 0 and 0x41 otherwise; with brake 1 it sends
    /// 0x41. m2stop uses 0x62 and 0x42 in the same way.
    /// </summary>
    internal static void m1stop()
    {
        if (Primitive.ConvertToBoolean((m1brake == 0)))
        {
            mcommand = 0x61;
        }
        else
        {
            mcommand = 0x41;
        }
        mwritecommand();
    }

    internal static void m2stop()
    {
        if (Primitive.ConvertToBoolean((m2brake == 0)))
        {
            mcommand = 0x62;
        }
        else
        {
            mcommand = 0x42;
        }
        mwritecommand();
    }

    /// <summary>
    /// Sends 0x72 through mwritecommand; rightmove issues it before its first head swing.
    /// </summary>
    internal static void m1reset()
    {
        mcommand = 0x72;
        mwritecommand();
    }

    /// <summary>
    /// m2reset and mreset send 0x73 and 0x52 in the same way.
    /// </summary>
    internal static void m2reset()
    {
        mcommand = 0x73;
        mwritecommand();
    }

    internal static void mreset()
    {
        mcommand = 0x52;
        mwritecommand();
    }

    /// <summary>
    /// Polls the three I2C sensors in turn, taking byte 1 as the high byte and byte 0 as the low
    /// byte. IR bytes 52 and 8 give (8*256 + 52) / 100 = 21 as targettemp. ToF bytes 44 and 1 give
    /// 300 - 30 = 270 as targetdist. The camera's single byte becomes numobjects.
    /// </summary>
    internal static void sensorread()
    {
        irreaddata = SmallBasicEV3Extension.Sensor.CommunicateI2C(irport, iraddr, irwritebyte, irreadbyte, irwritedata);
        targettemp = (Primitive.GetArrayValue(irreaddata, 1) * 256 + Primitive.GetArrayValue(irreaddata, 0)) / 100;
        tofreaddata = SmallBasicEV3Extension.Sensor.CommunicateI2C(tofport, tofaddr, tofwritebyte, tofreadbyte, tofwritedata);
        targetdist = Primitive.GetArrayValue(tofreaddata, 1) * 256 + Primitive.GetArrayValue(tofreaddata, 0) - 30;
        camreaddata = SmallBasicEV3Extension.Sensor.CommunicateI2C(camport, camaddr, camwritebyte, camreadbyte, camwritedata);
        numobjects = Primitive.GetArrayValue(camreaddata, 0);
    }

    /// <summary>
    /// Adds targettemp to the running mean only when it is at most averagedirecttemp + 2.5,
    /// weighting the old mean by wallcounter. A mean of 20 over 4 readings plus a reading of 21
    /// gives 101 / 5 = 20.2. A hotter reading only sets heat, so warm sources never raise the
    /// baseline.
    /// </summary>
    internal static void averagetempadjust()
    {
        if (Primitive.ConvertToBoolean((targettemp <= averagedirecttemp + 2.5)))
        {
            averagedirecttemp = (averagedirecttemp * wallcounter + targettemp) / (wallcounter + 1);
            wallcounter += 1;
        } else
        {
            heat = "True";
        }
    }

    /// <summary>
    /// Takes three readings. The first is front; the second, stored as right, follows a 1200 ms
    /// forward run of m1; the third, stored as left, follows a 1200 ms backward run. A final 146 ms
    /// forward pulse ends the sweep, and every stop is followed by a 50 ms settle. Each reading
    /// updates the temperature mean and one wall flag. A camera count is added only for a walled
    /// direction, so isvictim becomes "True" when a walled direction reported objects.
    /// </summary>
    internal static void sensorgathering()
    {
        objecttotal = 0;
        m1speed = sensorspeed;
        sensorread();
        averagetempadjust();
        fdist = targetdist;
        frontdirecttemp = targettemp;
        fwall1check();
        if (Primitive.ConvertToBoolean((fwall1 == "True")))
        {
            objecttotal += numobjects;
        }

        m1speed = sensorspeed;
        m1seconds = 2;
        m1start();
        Program.Delay(1200);
        m1stop();
        Program.Delay(50);
        sensorread();
        averagetempadjust();
        rdist = targetdist;
        rightdirecttemp = targettemp;
        rwall1check();
        if (Primitive.ConvertToBoolean((rwall1 == "True")))
        {
            objecttotal += numobjects;
        }

        m1speed = 0 - sensorspeed;
        m1seconds = 2;
        m1start();
        Program.Delay(1200);
        m1stop();
        Program.Delay(50);
        sensorread();
        averagetempadjust();
        ldist = targetdist;
        leftdirecttemp = targettemp;
        lwall1check();
        if (Primitive.ConvertToBoolean((lwall1 == "True")))
        {
            objecttotal += numobjects;
        }

        m1speed = sensorspeed;
        m1seconds = 1;
        m1start();
        Program.Delay(146);
        m1stop();
        Program.Delay(50);
        if (Primitive.ConvertToBoolean((objecttotal > 0)))
        {
            isvictim = "True";
        } else
        {
            isvictim = "False";
        }
    }

    /// <summary>
    /// Reads three raw channels from port 4 and widens minread and maxread. Each channel is
    /// normalised as 100 * (read - min) / (max - min). With min 45 and max 180, a red reading of 50
    /// gives 100 * 5 / 135, about 3.7, which counts as dark.
    /// </summary>
    internal static void colorread()
    {
        SmallBasicEV3Extension.Sensor.SetMode(4, 4);
        read = SmallBasicEV3Extension.Sensor.ReadRaw(4, 3);

        i = 0;
        while (Primitive.ConvertToBoolean((i <= 2)))
        {
            if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(read, i) > Primitive.GetArrayValue(maxread, i)), (Primitive.GetArrayValue(read, i) < Primitive.GetArrayValue(maxread, i) * silverdif))))
            {
                maxread = Primitive.SetArrayValue(Primitive.GetArrayValue(read, i), maxread, i);
            }
            
            
            if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(read, i) < Primitive.GetArrayValue(minread, i))))
            {
                minread = Primitive.SetArrayValue(Primitive.GetArrayValue(read, i), minread, i);
            }
            
            i += 1;
        }

        i = 0;
        while (Primitive.ConvertToBoolean((i <= 2)))
        {
            normreading = Primitive.SetArrayValue(100 * (Primitive.GetArrayValue(read, i) - Primitive.GetArrayValue(minread, i)) / (Primitive.GetArrayValue(maxread, i) - Primitive.GetArrayValue(minread, i)), normreading, i);
            i += 1;
        }
        
        blackcounter = 0;
        i = 0;
        while (Primitive.ConvertToBoolean((i <= 2)))
        {
            if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(normreading, i) < blacknorm)))
            {
                blackcounter += 1;
            }
            
            i += 1;
        }

        // blacktile is cleared on every call, so it reflects only the latest reading, and it needs
        // all three channels dark.
        blacktile = "False";
        if (Primitive.ConvertToBoolean((blackcounter == 3)))
        {
            blacktile = "True";
        }
    }

    /// <summary>
    /// Chooses one move from the three wall flags, keeping to the right wall. A missing right wall
    /// always leads to rightmove, after ladjustment when a left wall exists and after fadjustment
    /// when a front wall exists. With a right wall, all three walls lead to backmove, and an open
    /// front leads to radjustment then frontmove. A blocked front with no left wall leads to
    /// radjustment, fadjustment and leftmove.
    /// </summary>
    internal static void rightwallfollow()
    {
        if (Primitive.ConvertToBoolean((rwall1 == "True")))
        {
            if (Primitive.ConvertToBoolean((lwall1 == "True")))
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    backmove();
                    fourmotorsbreak();
                }
                else
                {
                    
                    radjustment();
                    fourmotorsbreak();
                    frontmove();
                    fourmotorsbreak();
                }
            }
            else
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    radjustment();
                    fourmotorsbreak();
                    fadjustment();
                    fourmotorsbreak();
                    leftmove();
                    fourmotorsbreak();
                }
                else
                {
                    radjustment();
                    fourmotorsbreak();
                    frontmove();
                    fourmotorsbreak();
                }
            }
        }
        else
        {


            if (Primitive.ConvertToBoolean((lwall1 == "True")))
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    ladjustment();
                    fourmotorsbreak();
                    fadjustment();
                    fourmotorsbreak();
                    rightmove();
                    fourmotorsbreak();
                }
                else
                {
                    ladjustment();
                    fourmotorsbreak();
                    rightmove();
                    fourmotorsbreak();
                }

            }
            else
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    fadjustment();
                    fourmotorsbreak();
                    rightmove();
                    fourmotorsbreak();
                }
                else
                {
                    rightmove();
                    fourmotorsbreak();
                }
            }
        }
    }

    /// <summary>
    /// Mirror for the left wall. A missing left wall always leads to leftmove, after radjustment
    /// when a right wall exists and after fadjustment when a front wall exists. With a left wall,
    /// all three walls lead to backmove. An open front drives forward after radjustment when both
    /// sides are walled, or after ladjustment otherwise. A blocked front with no right wall leads
    /// to ladjustment, fadjustment and rightmove.
    /// </summary>
    internal static void leftwallfollow()
    {
        if (Primitive.ConvertToBoolean((lwall1 == "True")))
        {
            if (Primitive.ConvertToBoolean((rwall1 == "True")))
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    backmove();
                    fourmotorsbreak();

                }
                else
                {
                    radjustment();
                    fourmotorsbreak();
                    frontmove();
                    fourmotorsbreak();
                }
            }
            else
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    ladjustment();
                    fourmotorsbreak();
                    fadjustment();
                    fourmotorsbreak();
                    rightmove();
                    fourmotorsbreak();
           
                }
                else
                {
                    ladjustment();
                    fourmotorsbreak();
                    frontmove();
                }
            }
            
        }
        else
        {
            if (Primitive.ConvertToBoolean((rwall1 == "True")))
            {
                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    radjustment();
                    fourmotorsbreak();
                    fadjustment();
                    leftmove();
                    fourmotorsbreak();
                }
                else
                {
                    radjustment();
                    fourmotorsbreak();
                    leftmove();
                    fourmotorsbreak();
                }
            }
            else
            {

                if (Primitive.ConvertToBoolean((fwall1 == "True")))
                {
                    fadjustment();
                    fourmotorsbreak();
                    leftmove();
                    fourmotorsbreak();
                }
                else
                {
                    leftmove();
                    fourmotorsbreak();
                }
            }
        }

    }

    /// <summary>
    /// Converts the robot-relative wall flags into one absolute total in walltotal, using the
    /// offset for the current bearing. If truebearing matches no name, differencewallcalc keeps its
    /// previous value, which is 0 at start.
    /// </summary>
    internal static void wallorientationcalculation()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(truedirection, i) == truebearing)))
            {
                differencewallcalc = Primitive.GetArrayValue(changewallcalc, i);
            }
            
            i += 1;
        }

        // Front, right and left walls read wallcalcarray at base indexes 1, 2 and 4, each shifted
        // by the bearing offset. Facing East (offset 1), a front wall alone reads index 2, giving
        // 2.
        if (Primitive.ConvertToBoolean((fwall1 == "True")))
        {
            if (Primitive.ConvertToBoolean((lwall1 == "True")))
            {
                if (Primitive.ConvertToBoolean((rwall1 == "True")))
                {
                    // Facing West (offset -1) with all three walls, indexes 0, 1 and 3 give 8 + 1
                    // + 4 = 13: the West, North and South bits.
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 1 + differencewallcalc) + 
                        Primitive.GetArrayValue(wallcalcarray, 2 + differencewallcalc) + 
                        Primitive.GetArrayValue(wallcalcarray, 4 + differencewallcalc);
                }
                else
                {
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 1 + differencewallcalc) + 
                        Primitive.GetArrayValue(wallcalcarray, 4 + differencewallcalc);
                }
            }
            else
            {
                if (Primitive.ConvertToBoolean((rwall1 == "True")))
                {
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 1 + differencewallcalc) + 
                        Primitive.GetArrayValue(wallcalcarray, 2 + differencewallcalc);
                }
                else
                {
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 1 + differencewallcalc);
                }
            }
        }
        else
        {
            if (Primitive.ConvertToBoolean((lwall1 == "True")))
            {
                if (Primitive.ConvertToBoolean((rwall1 == "True")))
                {
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 2 + differencewallcalc) + 
                        Primitive.GetArrayValue(wallcalcarray, 4 + differencewallcalc);
                }
                else
                {
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 4 + differencewallcalc);
                }
            }
            else
            {
                if (Primitive.ConvertToBoolean((rwall1 == "True")))
                {
                    walltotal =
                        Primitive.GetArrayValue(wallcalcarray, 2 + differencewallcalc);
                }
                else
                {
                    walltotal = 0;
                }
            }
        }

    }

    /// <summary>
    /// Decodes the current tile's wall digit into the four wall flags by taking off 8 (West), 4
    /// (South), 2 (East) and 1 (North) in turn. "D" gives 13, which sets West, South and North and
    /// clears East. A value of 0 clears all four.
    /// </summary>
    internal static void wallcalculation()
    {
        // The layout is read from slot x*3-2, where wallarraycalculation stores the wall digit.
        currentwalllayout = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), currentx * 3 - 2);
        hexvalue = currentwalllayout;
        hextodec();
        currentwalllayout = decvalue;
        wallcount = currentwalllayout;
        if (Primitive.ConvertToBoolean((currentwalllayout > 0)))
        {
            if (Primitive.ConvertToBoolean((wallcount - 8 >= 0)))
            {
                westwall = "True";
                wallcount -= 8;
                if (Primitive.ConvertToBoolean((wallcount - 4 >= 0)))
                {
                    southwall = "True";
                    wallcount -= 4;
                    if (Primitive.ConvertToBoolean((wallcount - 2 >= 0)))
                    {
                        eastwall = "True";
                        wallcount -= 2;
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                    else
                    {
                        eastwall = "False";
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                }
                else
                {
                    southwall = "False";
                    if (Primitive.ConvertToBoolean((wallcount - 2 >= 0)))
                    {
                        eastwall = "True";
                        wallcount -= 2;
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                    else
                    {
                        eastwall = "False";
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                }
            }
            else
            {
                westwall = "False";
                if (Primitive.ConvertToBoolean((wallcount - 4 >= 0)))
                {
                    southwall = "True";
                    wallcount -= 4;
                    if (Primitive.ConvertToBoolean((wallcount - 2 >= 0)))
                    {
                        eastwall = "True";
                        wallcount -= 2;
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                    else
                    {
                        eastwall = "False";
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                }
                else
                {
                    southwall = "False";
                    if (Primitive.ConvertToBoolean((wallcount - 2 >= 0)))
                    {
                        eastwall = "True";
                        wallcount -= 2;
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                        }
                    }
                    else
                    {
                        eastwall = "False";
                        if (Primitive.ConvertToBoolean((wallcount - 1 >= 0)))
                        {
                            northwall = "True";
                        }
                        else
                        {
                            northwall = "False";
                            // This branch is reached only when the value is above 0 but below 1,
                            // because any value of 1 or more sets at least one flag.
                            wallcount = "Floating";
                        }
                    }
                }
            }
        }
        else
        {
            northwall = "False";
            eastwall = "False";
            southwall = "False";
            westwall = "False";
        }

    }

    internal static void centerlocation()
    {
        currentx = centerx;
        currenty = centery;
    }

    /// <summary>
    /// Writes the current tile's victim slot, 1 when victimtrue is "True" and 0 otherwise, and
    /// stores the updated row back into maparray. victimoperation reads this slot to skip tiles
    /// already marked.
    /// </summary>
    internal static void victimmapping()
    {
        if (Primitive.ConvertToBoolean((victimtrue == "True")))
        {
            maparray = Primitive.SetArrayValue(Primitive.SetArrayValue(1, Primitive.GetArrayValue(maparray, currenty), currentx * 3 - 1), maparray, currenty);
        }
        else
        {
            maparray = Primitive.SetArrayValue(Primitive.SetArrayValue(0, Primitive.GetArrayValue(maparray, currenty), currentx * 3 - 1), maparray, currenty);
        }
    }

    /// <summary>
    /// Adds 1 to the current tile's visit count while its value is 15 or less, so counting stops at
    /// 16. A count of 15 becomes 16, and 16 read through hextodec is still 16, which is above the
    /// limit.
    /// </summary>
    internal static void frequencycalculation()
    {
        hexvalue = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), currentx * 3);
        hextodec();
        if (Primitive.ConvertToBoolean((decvalue <= 15)))
        {
            maparray = Primitive.SetArrayValue(Primitive.SetArrayValue(Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), currentx * 3) + 1, Primitive.GetArrayValue(maparray, currenty), currentx * 3), maparray, currenty);
        }
    }

    /// <summary>
    /// Sets the centre tile's visit count to 1, whatever currentx and currenty hold.
    /// </summary>
    internal static void setstartfrequency()
    {
        maparray = Primitive.SetArrayValue(Primitive.SetArrayValue(1, Primitive.GetArrayValue(maparray, centery), centerx * 3), maparray, centery);
    }

    /// <summary>
    /// Stores walltotal as one hex digit in the current tile's wall slot, so 13 becomes "D".
    /// dectohex reduces the value modulo 16 first.
    /// </summary>
    internal static void wallarraycalculation()
    {
        decvalue = walltotal;
        dectohex();
        maparray = Primitive.SetArrayValue(Primitive.SetArrayValue(hexvalue, Primitive.GetArrayValue(maparray, currenty), currentx * 3 - 2), maparray, currenty);
    }

    /// <summary>
    /// Sets x and y to the tile one step along truebearing: North decreases y, East increases x,
    /// South increases y and West decreases x. neglocation -1 would point one step back instead.
    /// currentx and currenty do not move, and when truebearing matches no name, x and y keep their
    /// old values.
    /// </summary>
    internal static void locationmapping()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(truedirection, i) == truebearing)))
            {
                if (Primitive.ConvertToBoolean((i == 1)))
                {
                    y = currenty + 1 * -neglocation;
                    x = currentx;
                } else if (Primitive.ConvertToBoolean((i == 2)))
                {
                    y = currenty;
                    x = currentx + 1 * neglocation;
                } else if (Primitive.ConvertToBoolean((i == 3)))
                {
                    y = currenty + 1 * neglocation;
                    x = currentx;
                } else
                {
                    y = currenty;
                    x = currentx + 1 * -neglocation;
                }
            }
            i += 1;
        }

    }

    /// <summary>
    /// Reads the visit counts of the tiles in front, to the right and to the left for the current
    /// bearing. Facing East, front is column x + 1, right is row y + 1 and left is row y - 1. With
    /// no matching bearing the three fields keep their values.
    /// </summary>
    internal static void adjacenttilefrequencycalculation()
    {
        i = 1;
        while (Primitive.ConvertToBoolean((i <= 4)))
        {
            if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(truedirection, i) == truebearing)))
            {
                if (Primitive.ConvertToBoolean((i == 1)))
                {
                    fronttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty - 1), currentx * 3);
                    righttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), (currentx + 1) * 3);
                    lefttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), (currentx - 1) * 3);
                }
                else if (Primitive.ConvertToBoolean((i == 2)))
                {
                    fronttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), (currentx + 1) * 3);
                    righttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty + 1), currentx * 3);
                    lefttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty - 1), currentx * 3);
                }
                else if (Primitive.ConvertToBoolean((i == 3)))
                {
                    fronttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty + 1), currentx * 3);
                    righttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), (currentx - 1) * 3);
                    lefttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), (currentx + 1) * 3);
                }
                else
                {
                    fronttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty), (currentx - 1) * 3);
                    righttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty - 1), currentx * 3);
                    lefttilefrequency = Primitive.GetArrayValue(Primitive.GetArrayValue(maparray, currenty + 1), currentx * 3);
                }
            }
            
            i += 1;
        }
    }

    /// <summary>
    /// Writes the three tilefrequency counts into movementpriority in ascending order. The first
    /// block covers the six strict orders, the second each case with exactly two equal counts, and
    /// the last all three equal. Front 2, right 0, left 1 matches the right &lt; left &lt; front
    /// branch and gives 0, 1, 2.
    /// </summary>
    internal static void prioritycalculation()
    {
        if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 1) != Primitive.GetArrayValue(tilefrequency, 2)), (Primitive.GetArrayValue(tilefrequency, 2) != Primitive.GetArrayValue(tilefrequency, 3)))))
        {
            if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 1) < Primitive.GetArrayValue(tilefrequency, 2)), (Primitive.GetArrayValue(tilefrequency, 2) < Primitive.GetArrayValue(tilefrequency, 3)))))
            {
                i = 1;
                while (Primitive.ConvertToBoolean((i <= 3)))
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, i), movementpriority, i);
                    i += 1;
                }
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 1) < Primitive.GetArrayValue(tilefrequency, 3)), (Primitive.GetArrayValue(tilefrequency, 3) < Primitive.GetArrayValue(tilefrequency, 2)))))
            {
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 1);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 2);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 3);
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 2) < Primitive.GetArrayValue(tilefrequency, 1)), (Primitive.GetArrayValue(tilefrequency, 1) < Primitive.GetArrayValue(tilefrequency, 3)))))
            {
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 1);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 2);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 3);
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 2) < Primitive.GetArrayValue(tilefrequency, 3)), (Primitive.GetArrayValue(tilefrequency, 3) < Primitive.GetArrayValue(tilefrequency, 1)))))
            {
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 1);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 2);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 3);
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 3) < Primitive.GetArrayValue(tilefrequency, 1)), (Primitive.GetArrayValue(tilefrequency, 1) < Primitive.GetArrayValue(tilefrequency, 2)))))
            {
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 1);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 2);
                movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 3);
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 3) < Primitive.GetArrayValue(tilefrequency, 2)), (Primitive.GetArrayValue(tilefrequency, 2) < Primitive.GetArrayValue(tilefrequency, 1)))))
            {
                i = 1;
                while (Primitive.ConvertToBoolean((i <= 3)))
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 4 - i), movementpriority, i);
                    i += 1;
                }
            }

            
        }
        
        // Each inner branch needs the third count to differ, so the all-equal case falls through
        // to the next block. Front 3, right 3, left 1 still puts the lower value first: 1, 3, 3.
        if (Primitive.ConvertToBoolean(Primitive.op_Or(Primitive.op_Or((Primitive.GetArrayValue(tilefrequency, 1) == Primitive.GetArrayValue(tilefrequency, 2)), (Primitive.GetArrayValue(tilefrequency, 1) == Primitive.GetArrayValue(tilefrequency, 3))), (Primitive.GetArrayValue(tilefrequency, 2) == Primitive.GetArrayValue(tilefrequency, 3)))))
        {
            if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 1) == Primitive.GetArrayValue(tilefrequency, 2)), (Primitive.GetArrayValue(tilefrequency, 1) != Primitive.GetArrayValue(tilefrequency, 3)))))
            {
                if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(tilefrequency, 1) < Primitive.GetArrayValue(tilefrequency, 3))))
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 1);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 2);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 3);
                }
                else
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 1);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 2);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 3);
                }
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 1) == Primitive.GetArrayValue(tilefrequency, 3)), (Primitive.GetArrayValue(tilefrequency, 1) != Primitive.GetArrayValue(tilefrequency, 2)))))
            {
                if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(tilefrequency, 1) < Primitive.GetArrayValue(tilefrequency, 2))))
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 1);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 2);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 3);
                }
                else
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 1);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 2);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 3);
                }
            } else if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 2) == Primitive.GetArrayValue(tilefrequency, 3)), (Primitive.GetArrayValue(tilefrequency, 2) != Primitive.GetArrayValue(tilefrequency, 1)))))
            {
                if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(tilefrequency, 2) < Primitive.GetArrayValue(tilefrequency, 1))))
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 1);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 2);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 3);
                }
                else
                {
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 1);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 2);
                    movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 3);
                }
            }
        }
        
        if (Primitive.ConvertToBoolean(Primitive.op_And((Primitive.GetArrayValue(tilefrequency, 1) == Primitive.GetArrayValue(tilefrequency, 2)), (Primitive.GetArrayValue(tilefrequency, 2) == Primitive.GetArrayValue(tilefrequency, 3)))))
        {
            movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 2), movementpriority, 1);
            movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 1), movementpriority, 2);
            movementpriority = Primitive.SetArrayValue(Primitive.GetArrayValue(tilefrequency, 3), movementpriority, 3);
        }

    }

    /// <summary>
    /// Takes the least-visited move that movepossible allows. Because the priorities are counts,
    /// each slot is matched to a direction by equal value. A move happens only when the matching
    /// movepossible entry is "True"; if none is, the method returns without moving.
    /// </summary>
    internal static void preferentialfollow()
    {
        i = 1;
        leaveth = "False";
        // The loop walks movementpriority slots 1 to 3. It leaves when a possible move has been
        // made, and each slot is matched against the front, right and left counts in that order.
        while (Primitive.ConvertToBoolean(Primitive.op_And((leaveth == "False"), (i <= 3))))
        {
            if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(movementpriority, i) == fronttilefrequency)))
            {
                if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(movepossible, 1) == "True")))
                {
                    frontmove();
                    leaveth = "True";
                }
            } else if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(movementpriority, i) == righttilefrequency)))
            {
                if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(movepossible, 2) == "True")))
                {
                    rightmove();
                    leaveth = "True";
                }
            } else if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(movementpriority, i) == lefttilefrequency)))
            {
                if (Primitive.ConvertToBoolean((Primitive.GetArrayValue(movepossible, 3) == "True")))
                {
                    leftmove();
                    leaveth = "True";
                }
            }
            
            i += 1;
        }

    }

    /// <summary>
    /// Leaves decvalue reduced modulo 16 and sets hexvalue to the matching character of hexstring:
    /// 13 gives "D" and 16 gives "0".
    /// </summary>
    internal static void dectohex()
    {
        decvalue = 
            Math.Remainder(
                decvalue
                    , 16);
        hexvalue = 
            Text.GetSubText(
                hexstring
                    , decvalue + 1
                    , 1);
    }

    /// <summary>
    /// Turns one hex digit in hexvalue into decvalue. Letters A to F become 10 to 15, and a number
    /// above 9 stays as it is. Then the tens part is kept and the units digit is added back from
    /// decstring: "D" gives 10 + 3 = 13, and "7" gives 0 + 7 = 7. hexvalue is left holding the
    /// units digit.
    /// </summary>
    internal static void hextodec()
    {
        if (Primitive.ConvertToBoolean((hexvalue > 9)))
        {
        } else if (Primitive.ConvertToBoolean((hexvalue == "A")))
        {
            hexvalue = 10;
        } else if (Primitive.ConvertToBoolean((hexvalue == "B")))
        {
            hexvalue = 11;
        } else if (Primitive.ConvertToBoolean((hexvalue == "C")))
        {
            hexvalue = 12;
        } else if (Primitive.ConvertToBoolean((hexvalue == "D")))
        {
            hexvalue = 13;
        } else if (Primitive.ConvertToBoolean((hexvalue == "E")))
        {
            hexvalue = 14;
        } else if (Primitive.ConvertToBoolean((hexvalue == "F")))
        {
            hexvalue = 15;
        }

        decvalue = hexvalue - Math.Remainder(hexvalue, 10);
        hexvalue = 
            Math.Remainder(
                hexvalue
                    , 10);
        decvalue += 
            Text.GetSubText(
                decstring
                    , hexvalue + 1
                    , 1);
    }
}
