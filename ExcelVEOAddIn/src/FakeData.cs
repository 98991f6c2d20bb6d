/*
 * Builds hard-coded sample records and appends them to a caller-supplied List<Record>. Three
 * static methods fill the list independently: three general RevitParameter values, seventeen
 * COBie-style ObjectProperty objects of twelve kinds, and eighteen sensor-style RevitParameter
 * readings. RevitParameter and every ObjectProperty subtype used here go into the same
 * List<Record>, so all of them must be assignable to Record, and one list can hold a mix. Nothing
 * is cleared or deduplicated: calling a method twice appends a second set, with new identifiers
 * wherever Guid.NewGuid is used.
 */
using System;
using System.Collections.Generic;
using log4net;
using M6Geometry.ObjectProperties;
using M6Geometry.ObjectProperties.COBie;
using sysM6Text = m6pb_cs.M6Text;

namespace ExcelVEOAddIn
{
	/// <summary>
	/// Holds no state; every method is static and writes only to the list it is given, so the
	/// methods can be called in any order, and the list simply reflects that call order.
	/// </summary>
	class FakeData
	{
		/// <summary>
		/// Appends three RevitParameter records, each with a fixed first GUID and a fresh
		/// Guid.NewGuid second GUID, so the first identifier stays the same across runs while the
		/// second changes on every call. A null list throws NullReferenceException at the first
		/// Add.
		/// </summary>
		public static void CreateFake_RevitParameters( List<Record> list )
		{
			RevitParameter rp;
			// Each record is built in three steps (construct, set one typed value, set creation
			// info), and only then is it added to the list.
			rp = new RevitParameter(
				new Guid("{ffaa3550-2c77-ffe0-3e9c-01714dd7ba21}"),
				Guid.NewGuid(),
				3,
				"somegroup",
				"foo"
				);
			// Stores a double; the next record uses the int setter, so the set covers both value
			// kinds.
			rp.SetRevitParameterValue_Double(1.23455432);
			// Every SetCreationInfo call in this file passes Guid.Empty; the timestamp here is
			// local DateTime.Now, whereas the COBie records below use DateTime.UtcNow.
			rp.SetCreationInfo( "tester", Guid.Empty, DateTime.Now );
			list.Add( rp );

			rp = new RevitParameter(
				new Guid("{a0085076-33c7-4a7c-b839-897cc1660f96}"),
				Guid.NewGuid(),
				4,
				"somegroup",
				"bar"
				);
			rp.SetRevitParameterValue_Int(666);
			rp.SetCreationInfo("tester", Guid.Empty, DateTime.Now);
			list.Add(rp);

			// Same group "somegroup" and name "bar" as the record before, but with a different
			// fixed GUID, value 9999 and creator, so two records share one name.
			rp = new RevitParameter(
				new Guid( "{a0085076-30c7-4a7c-b839-897cc1660f96}" ),
				Guid.NewGuid(),
				4,
				"somegroup",
				"bar"
				);
			rp.SetRevitParameterValue_Int(9999);
			// AddDays(0.5) dates this record twelve hours after the two before it, e.g. 20:00 when
			// they read 08:00.
			rp.SetCreationInfo("reviewer", Guid.Empty, DateTime.Now.AddDays(0.5));
			list.Add(rp);
		}

		/// <summary>
		/// Appends seventeen records of twelve COBie property kinds, all held in the ObjectProperty
		/// local op so each can be added to the List&lt;Record&gt;. Every object gets two fresh
		/// Guid.NewGuid identifiers, so no two runs produce matching ids.
		/// </summary>
		public static void CreateFake_CobieProperties(List<Record> list)
		{
			ObjectProperty op;

			// Arguments are positional strings; this Document record passes "IfcWindowStyle" where
			// the second one further down passes string.Empty, so both a filled and an empty value
			// reach that slot.
			op = new Document_CobieProperty(Guid.NewGuid(), Guid.NewGuid(),
				"some name",
				"a/b/c",
				"this document is very important",
				"Approvals Dept.",
				"Stage 1",
				"SomeSheetName",
				"rowName??",
				"/a/certain/directory",
				"theDoc.pdf",
				"reference?",
				"IfcWindowStyle",
				"Pat Sample",
				DateTime.UtcNow);
			list.Add(op);

			// One address argument is an empty string, so this record carries an empty field; the
			// same contact address is passed twice, once near the start and once just before the
			// timestamp.
			op = new Contact_CobieProperty(
			Guid.NewGuid(),
			Guid.NewGuid(),

			 "contact@sample.example",
			 "Architect",
			 "Lead Design",
			  "Sample Design Inc",
			  "(555) 555-5555",
			  "Ass-Kicking",
			  "AK",
			   "Pat",
			   "Sample",
			   "100 Sample Street",
				"",
				"Springfield",
				"ST",
				"00000",
				"USA",
				"contact@sample.example",

				DateTime.UtcNow
				);
			list.Add( op );


			// The member list is one comma-separated string, "component1, component2", not a
			// collection.
			op = new System_CobieProperty(
			Guid.NewGuid(), Guid.NewGuid(), "A/C", "HVAC",
			"Keeps stuff cool",
			"component1, component2", "contact@sample.example",
			DateTime.UtcNow);
			list.Add( op );
			
			// The numeric-looking values "234" and "2" are passed as strings.
			op = new Spare_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),
				"spare thing",
				"spare stuff",
				"sparey",
				"junk",
				"Acme",
				"234",
				"2",

				"contact@sample.example",
				DateTime.UtcNow);
			list.Add( op );

			op = new Resource_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),
				"Gold",
				"Precious Metals",
				"shiny",

				"contact@sample.example",
				DateTime.UtcNow );
			list.Add( op );

			// Job mixes types: durationValue 30 and frequencyValue 1 are ints, while startValue
			// "5" is a string paired with the unit "am".
			op = new Job_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),

				"Make the donuts", // name
				"Food prep", // category 
				"Deep fry dough", // description

				"Tasty.", // instruction

				"Donut", // resourceName
				30, // durationValue
				"minutes", // durationUnit 

				"5", // startValue
				"am", // startUnit 

				1,	// frequencyValue
				"daily", // frequencyUnit 

				"091824", // taskNumber 
				"Make dough", // taskName 
				"sugar, flour, oil, moustache", // taskStartup

				"The Dunkin Donuts Guy", // author 
				
				DateTime.UtcNow );
			list.Add( op );

			op = new Document_CobieProperty(Guid.NewGuid(), Guid.NewGuid(),
				"some name 2",
				"a/b/c/d",
				"this document is less important",
				"Approvals Dept.",
				"Stage 1",
				"SomeSheetName",
				"rowName??",
				"/a/certain/directory",
				"theOtherDoc.pdf",
				"reference?",
				string.Empty,
				"Pat Sample",
				DateTime.UtcNow);
			list.Add(op);

			// The two Floor records stack: Floor 1 has elevation 0.0 and height 20.0, so it tops
			// out at 0 + 20 = 20.0, which is exactly Floor 2's elevation.
			op = new Floor_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),
				"Floor 1", // name 
				"category", // category 
				"this floor will obey the laws of gravity", // description 
				0.0, // elevation 
				20.0, // height 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);
			op = new Floor_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),
				"Floor 2", // name 
				"category", // category 
				"this floor will float", // description 
				20.0, // elevation 
				10.0, // height 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			string FacilityName = "Tower 9";
			op = new Facility_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),

				FacilityName, // name 
				"category", // category
				"Facility for processing human corpses into Soylent Green", // description 
				"Soylent Green", // projectName 
				"100 Sample Street", // siteName 
				"inches", // linearUnits 
				"sq. feet", // areaUnits 
				"cubic feet", // volumeUnits 
				"$", // currencyUnit 
				"area measurement?", // areaMeasurement 
				"extSiteObject", // extSiteObject 
				"extSiteIdentifier", // extSiteIdentifier 
				"extFacilityObject", // extFacilityObject 
				"extFacilityIdentifier", //extFacilityIdentifier 
				"The project description", // projectDescription 
				"The site description", // siteDescription 
				"Phase II", // phase 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			// Space-A names "Floor 2" as its floor, matching the second Floor record by string;
			// its gross area 200.0 exceeds its net area 180.0 by 20.0, and its usable height 10.0
			// equals that floor's height.
			op = new Space_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),

				"Space-A", // name 
				"SpaceCat", // category 
				"The space in which certain things Are", // description 
				"Floor 2", // floorName 
				"SomeRoomTag", // roomTag 
				10.0, // usableHeight 
				200.0, // grossArea 
				180.0, // netArea 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			// The zone lists its spaces as a single string; "Space-A" is the only name and matches
			// the Space record above.
			op = new Zone_CobieProperty(
				Guid.NewGuid(),
				Guid.NewGuid(),

				"Zone X", // name 
				"ZoneCat", // category 
				"Zone with a Space", // description 
				"Space-A", // spaceNames 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			// Type records give both warranty durations as ints (5 for parts, 5 for labor) with
			// the unit "Years" and a lifetime of 20, but give the replacement cost as a string
			// that includes its currency sign.
			op = new Type_CobieProperty(
				Guid.NewGuid(), Guid.NewGuid(),

				"DoorType", // name 
				"DoorCat", // category 
				"door description", // description 
				"Fixed", // assetType 
				"Acme Doors, Inc.", // manufacturer 
				"D-12-345", // modelNumber 
				"Doors-N-Such", // warrantyGuarantorParts 
				5,  // warrantyDurationParts (yrs) 

				"Doors-N-Such", // warrantyGuarantorLabor 
				5,  // warrantyDurationLabor (yrs)
				"Years", // warrantyDurationUnit 

				"$100", // replacementCost 
				20,  // expectedLifetime 
				"Years", // expectedLifeUnit 

				"Warranty description", // warrantyDescription 
				"ifcDoorStyle", // ifcType 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			op = new Type_CobieProperty(
				Guid.NewGuid(), Guid.NewGuid(),

				"WindowType", // name 
				"WindowCat", // category 
				"window description", // description 
				"Fixed", // assetType 
				"Acme Windows, Inc.", // manufacturer 
				"win-555-001122", // modelNumber 
				"Windows-N-Such", // warrantyGuarantorParts 
				5,  // warrantyDurationParts (yrs) 

				"Windows-N-Such", // warrantyGuarantorLabor 
				5,  // warrantyDurationLabor (yrs)
				"Years", // warrantyDurationUnit 

				"$175", // replacementCost 
				20,  // expectedLifetime 
				"Years", // expectedLifeUnit 

				"Warranty description", // warrantyDescription 
				"ifcWindowStyle", // ifcType 
				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			// The four Component records point back by name: typeName matches a Type record
			// ("DoorType" or "WindowType"), and the floorName slot holds "Space-A". Install and
			// warranty start dates use local DateTime.Now, while createdOn uses UtcNow.
			op = new Component_CobieProperty(
				   Guid.NewGuid(), Guid.NewGuid(),
				"Door-A1", // name 
				"DoorType", // typeName 
				"description", // description 
				"Space-A", // floorName 
				"#100001", // serialNumber

				DateTime.Now,  // installDate
				DateTime.Now,  // warrantyStartDate 

				"tag123", // tagNumber 
				"barCode", // barCode 
				"assetId", // assetIdentifier 
				"ifcDoor", // ifcType 

				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			// Serial numbers and tag numbers differ for each component (#100001 to #100003 for the
			// doors, #900001 for the window); barCode and assetId are the same placeholder in all
			// four.
			op = new Component_CobieProperty(
				   Guid.NewGuid(), Guid.NewGuid(),
				"Door-A2", // name 
				"DoorType", // typeName 
				"description", // description 
				"Space-A", // floorName 
				"#100002", // serialNumber

				DateTime.Now,  // installDate
				DateTime.Now,  // warrantyStartDate 

				"tag124", // tagNumber 
				"barCode", // barCode 
				"assetId", // assetIdentifier 
				"ifcDoor", // ifcType 

				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			op = new Component_CobieProperty(
				   Guid.NewGuid(), Guid.NewGuid(),
				"Door-B1", // name 
				"DoorType", // typeName 
				"description", // description 
				"Space-A", // floorName 
				"#100003", // serialNumber

				DateTime.Now,  // installDate
				DateTime.Now,  // warrantyStartDate 

				"tag125", // tagNumber 
				"barCode", // barCode 
				"assetId", // assetIdentifier 
				"ifcDoor", // ifcType 

				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);

			op = new Component_CobieProperty(
				   Guid.NewGuid(), Guid.NewGuid(),
				"Window-A1", // name 
				"WindowType", // typeName 
				"description", // description 
				"Space-A", // floorName 
				"#900001", // serialNumber

				DateTime.Now,  // installDate
				DateTime.Now,  // warrantyStartDate 

				"tag333", // tagNumber 
				"barCode", // barCode 
				"assetId", // assetIdentifier 
				"ifcWindow", // ifcType 

				"Pat Sample", // author 
				DateTime.UtcNow // createdOn 
				);
			list.Add(op);
		}


		/// <summary>
		/// Appends eighteen sensor-style RevitParameter readings in three named series, each
		/// numbered from 1 by a shared counter that is reset between series. Every record passes -1
		/// as the integer argument and a fixed first GUID.
		/// </summary>
		public static void CreateFake_SensorList(List<Record> list)
		{
			// Postfix increment: "TriStack-" + sensorIdx++ uses the current value and then bumps
			// it, so the first record is TriStack-1 and the counter becomes 2.
			int sensorIdx = 1;

			RevitParameter rp;
			rp = new RevitParameter(
				new Guid("{9d4eca44-7efe-0525-eb69-587406d54e58}"),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			// Only TriStack-1 reads 78.15; TriStack-2 through TriStack-8 all read 78.2.
			rp.SetRevitParameterValue_Double(78.15);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{9d422824-896f-9454-e94b-5a74e0d5687c}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{7dd5cf84-6e62-b445-e9db-c8795f8e35d7}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{7debcb04-89ae-17e4-4ad9-0a3f97c0f555}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{8535d70c-2a6a-6819-d52b-4879d73e355f}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{7dfbeb84-b15e-cfbc-b2e9-3a8fe72075a5}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{7db52fa4-de22-24d5-19db-28b99fae35f7}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{7ddbcbe4-617e-bf4c-e2c9-3a6f4780f5a5}" ),
				Guid.NewGuid(),
				-1,
				"ExhaustSystem",
				"TriStack-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(78.2);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now);
			list.Add( rp );

			// After eight TriStack records the counter stands at 9, so this reset makes the next
			// series start at Chiller Temp-1; without it the names would continue from 9.
			sensorIdx = 1;
			rp = new RevitParameter(
				new Guid( "{c5e5fac7-1a1d-ec79-781c-b42b2d382f91}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Chiller Temp-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			// AddDays(-0.5) dates every Chiller and Subsystem record twelve hours before the
			// TriStack ones.
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{e77be40f-61af-c550-af45-cd393f8adf8f}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Chiller Temp-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{a565fa47-c26d-2431-4024-6c3b3d885f01}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Chiller Temp-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );

			// The counter stood at 4 after the three Chiller records; resetting it makes the
			// Subsystem names run from 1 to 7.
			sensorIdx = 1;
			
			// Subsystem records share the "Sensors" group with the Chiller series but use a
			// different name prefix; all seven read 91.6.
			rp = new RevitParameter(
				new Guid("{e61f46ed-b5f2-f57c-66c3-12129965cefc}"),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add(rp);

			rp = new RevitParameter(
				new Guid("{de274ee5-3176-71f8-ea4f-96969955dee4}"),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add(rp);

			rp = new RevitParameter(
				new Guid( "{d8214e13-4e8b-dc67-4fb4-ebdb6b179cac}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{1a212b3c-28be-b688-1287-19c41715918f}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );

			rp = new RevitParameter(
				new Guid("{de274ee5-3176-71f8-ea4f-96db9955dee4}"),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add(rp);

			rp = new RevitParameter(
				new Guid( "{eb23293c-bfc9-2739-e1f6-7722694bd18d}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );

			rp = new RevitParameter(
				new Guid( "{e6212b24-ac3a-2a0c-eefb-7adc0f059997}" ),
				Guid.NewGuid(),
				-1,
				"Sensors",
				"Subsystem-" + sensorIdx++
				);
			rp.SetRevitParameterValue_Double(91.6);
			rp.SetCreationInfo("n/a", Guid.Empty, DateTime.Now.AddDays(-0.5));
			list.Add( rp );
		}
	}
}
