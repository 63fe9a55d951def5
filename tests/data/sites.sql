-- Les sites distants du catalogue Habitat des tests
INSERT INTO client_transfert (ct_id, ct_libelle, ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_dern_transf, ct_actif) VALUES (1, 'Site A', 101, '127.0.0.1', 'SQLEXPRESS', 'SiteA', NULL, 'O');
INSERT INTO client_transfert (ct_id, ct_libelle, ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_dern_transf, ct_actif) VALUES (2, 'Site B', 102, '127.0.0.1', 'SQLEXPRESS', 'SiteB', '20261201 10:00:00', 'O');
INSERT INTO client_transfert (ct_id, ct_libelle, ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_dern_transf, ct_actif) VALUES (3, 'Site C', 103, '127.0.0.1', 'SQLEXPRESS', 'Absent', NULL, 'N');
