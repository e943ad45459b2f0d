/*
 * Holds the knobs for the generated mock data (counts, lengths, calendar range, amount limits) and
 * lazily owns one RandomData generator built from the fixed seed and the amount settings.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class GeneratedDataAdapterSettings
	{
		private const int dataGeneratorSeed = 1000;

		private readonly Lazy<RandomData> randomGenerator;

		public GeneratedDataAdapterSettings(decimal maxAmount, int maxDecimalPlaces)
		{
			this.MaxDecimalPlaces = maxDecimalPlaces;
			this.MaxAmount = maxAmount;

			// The generator is created on the first DataGenerator access and then reused, so every
			// provider sharing this settings object draws from one sequence.
			this.randomGenerator = new Lazy<RandomData>(() => new RandomData(dataGeneratorSeed, this.MaxAmount, this.MaxDecimalPlaces));
		}

		public static GeneratedDataAdapterSettings DefaultSettings
		{
			get
			{
				// Each read builds a new instance, so callers never share a generator through
				// DefaultSettings.
				return new GeneratedDataAdapterSettings(100000, 2)
				{
					AccountRootLevelCount = 10,
					MaxChildren = 5,
					MaxChildLevels = 2,
					AccountLength = 10,
					DimensionCount = 2,
					DimensionMemberCount = 5,
					DimensionLength = 10,
					CalendarStartingYear = 2014,
					CalendarYearCount = 3,
					CalendarFirstMonth = 7,
					CalendarIncludeQuarters = true
				};
			}
		}

		public int AccountRootLevelCount { get; set; }

		public int MaxChildren { get; set; }

		public int MaxChildLevels { get; set; }

		public int AccountLength { get; set; }

		public int DimensionCount { get; set; }

		public int DimensionMemberCount { get; set; }

		public int DimensionLength { get; set; }

		public int CalendarStartingYear { get; set; }

		public int CalendarYearCount { get; set; }

		public int CalendarFirstMonth { get; set; }

		public bool CalendarIncludeQuarters { get; set; }

		/// <summary>
		/// Private setters: these feed the generator and are fixed at construction.
		/// </summary>
		public decimal MaxAmount { get; private set; }

		public int MaxDecimalPlaces { get; private set; }

		internal RandomData DataGenerator
		{
			get
			{
				return this.randomGenerator.Value;
			}
		}
	}
}
