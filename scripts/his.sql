-- HIS stand-in: the hospital's own system that the extraction services read through ConnectionBuilder
-- (sys_hospitalconfig DataBaseType 2 = MySql, DbSource 127.0.0.1, port 3306). The scripts that query it
-- (sys_extract.ExecuteScript, mod_extract.ExecuteScript, rep_importconfig.ImportScript) are per-hospital
-- configuration and live in the performance database. Load with `bash scripts/db.sh his <db>`.
CREATE TABLE his_fee (
  id INT AUTO_INCREMENT PRIMARY KEY,
  dept VARCHAR(50) NOT NULL,
  category VARCHAR(50) NOT NULL,
  value DECIMAL(18,2) NOT NULL,
  fee_date DATETIME NOT NULL
) DEFAULT CHARSET=utf8mb4;

INSERT INTO his_fee (dept, category, value, fee_date) VALUES
('内科', '挂号费', 120.50, '2024-03-05 09:00:00'),
('内科', '检查费', 800.00, '2024-03-12 10:30:00'),
('内科', '挂号费', 30.00, '2024-03-31 18:00:00'),
('外科', '挂号费', 90.00, '2024-03-20 14:00:00'),
('外科', '手术费', 5000.00, '2024-03-28 16:00:00'),
('内科', '挂号费', 60.00, '2024-02-10 08:00:00'),
('外科', '手术费', 700.00, '2024-04-01 00:00:00');
